/// <summary>
/// Result whose JSON-like description puts Value under the SessionId key.
/// </summary>
class CounterResult : RalleTra.Result
{
    public uint Value;

    public override string Describe()
    {
        return string.Format("{{\"SessionId\":\"{0}\"}}", Value);
    }
}
