/// <summary>
/// Result describing Value as SessionId and Flag as a quoted true/false string.
/// </summary>
class FlagResult : RalleTra.Result
{
    public uint Value;
    public bool Flag;

    public override string Describe()
    {
        return string.Format("{{\"SessionId\":\"{0}\", \"Value\":\"{1}\"}}", Value, Flag ? "true" : "false");
    }
}
