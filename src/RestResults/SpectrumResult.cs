using System;

class SpectrumResult : RalleTra.Result
{
    public uint Index;
    public int Points;
    public double Gain;
    public double[] Magnitudes;
    public double[] Phases;

    public override string Describe()
    {
        string LeftChannelBase64 = Convert.ToBase64String(ConvertDoubleArrayToByte(Magnitudes));
        string RightChannelBase64 = Convert.ToBase64String(ConvertDoubleArrayToByte(Phases));
        return string.Format("{{\"SessionId\":\"{0}\", \"Dx\":\"{1}\", \"Left\":\"{2}\", \"Right\":\"{3}\"}}", Index, Gain, LeftChannelBase64, RightChannelBase64);
    }

    private byte[] ConvertDoubleArrayToByte(double[] RawDataLeft)
    {
        byte[] RawDataLeftBytes = new byte[RawDataLeft.Length * 8];
        System.Buffer.BlockCopy(RawDataLeft, 0, RawDataLeftBytes, 0, RawDataLeftBytes.Length);
        return RawDataLeftBytes;
    }
}
