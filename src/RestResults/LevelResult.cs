/// <summary>
/// Result rendering Index as SessionId and Level as a quoted Value.
/// </summary>
class LevelResult : RalleTra.Result
{
    public uint Index;
    public double Level;

    public override string Describe()
    {
        return string.Format("{{\"SessionId\":\"{0}\", \"Value\":\"{1}\"}}", Index, Level);
    }
}
