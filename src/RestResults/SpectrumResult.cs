/*
 * Serializes two channels into a JSON-like string with Index as SessionId, Dx, and each channel's
 * doubles as Base64.
 */
using System;

class SpectrumResult : RalleTra.Result
{
    public uint Index;
    public int Points;
    public double Dx;
    public double[] Left;
    public double[] Right;

    public override string Describe()
    {
        string LeftChannelBase64 = Convert.ToBase64String(ConvertDoubleArrayToByte(Left));
        string RightChannelBase64 = Convert.ToBase64String(ConvertDoubleArrayToByte(Right));
        return string.Format("{{\"SessionId\":\"{0}\", \"Dx\":\"{1}\", \"Left\":\"{2}\", \"Right\":\"{3}\"}}", Index, Dx, LeftChannelBase64, RightChannelBase64);
    }

    /// <summary>
    /// Copies the doubles' in-memory bytes, 8 per value, so 1024 values give 8192 bytes in the
    /// machine's byte order.
    /// </summary>
    private byte[] ConvertDoubleArrayToByte(double[] RawDataLeft)
    {
        byte[] RawDataLeftBytes = new byte[RawDataLeft.Length * 8];
        System.Buffer.BlockCopy(RawDataLeft, 0, RawDataLeftBytes, 0, RawDataLeftBytes.Length);
        return RawDataLeftBytes;
    }
}
