class SweepPointResult : RalleTra.Result
{
    public uint Index;
    public double Frequency;      // structure element
    public double Amplitude;        // structure element

    public override string Describe()
    {
        return string.Format("ValueUInt={0}   sampleRate={1}    maxLevel={2}", Index, Frequency, Amplitude);
    }
}
