class SweepPointResult : RalleTra.Result
{
    public uint Index;
    public double Frequency;      // structure element
    public double Amplitude;        // structure element

    public override string Describe()
    {
        return string.Format("{{\"SessionId\":\"{0}\", \"Left\":\"{1}\", \"Right\":\"{2}\"}}", Index, Frequency, Amplitude);
    }
}
