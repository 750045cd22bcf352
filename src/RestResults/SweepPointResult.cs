/// <summary>
/// Result for one sweep point, writing Index as SessionId plus the Left and Right values, each
/// quoted, in a JSON-like string.
/// </summary>
class SweepPointResult : RalleTra.Result
{
    public uint Index;
    public double Left;      // structure element
    public double Right;        // structure element

    public override string Describe()
    {
        return string.Format("{{\"SessionId\":\"{0}\", \"Left\":\"{1}\", \"Right\":\"{2}\"}}", Index, Left, Right);
    }
}
