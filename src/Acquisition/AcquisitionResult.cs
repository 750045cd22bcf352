class AcquisitionResult
{
    public double[] Values;
    public double[] Frequencies;
    public double SampleRate;
    public int Channel;
    public bool IsValid;
}
