/// <summary>
/// Result rendering Index as SessionId and Offset as Value, both quoted.
/// </summary>
class IntPairResult : RalleTra.Result
{
    public uint Index;
    public int Offset;

    public override string Describe()
    {
        return string.Format("{{\"SessionId\":\"{0}\", \"Value\":\"{1}\"}}", Index, Offset);
    }
}
