using System;

/// <summary>
/// Hold all of an acquisition's data in one class.
/// </summary>
internal class AcquisitionResult
{
    /// <summary>
    /// Cookie from this run.
    /// </summary>
    public uint Cookie = 0;

    public RalleTra.AcqSettings Settings;

    /// <summary>
    /// Time domain data being fed into the amplifier
    /// </summary>
    public double[] InputLeft;

    /// <summary>
    /// Time domain data being fed into the amplifier
    /// </summary>
    public double[] InputRight;

    /// <summary>
    /// Time domain data that came out of the amplifier
    /// </summary>
    public double[] ResultLeft;

    /// <summary>
    /// Time domain data that came out of the amplifier
    /// </summary>
    public double[] ResultRight;

    public double[] SpectrumLeft;

    public double[] SpectrumRight;

    public double[] InputSpectrumLeft;

    public double[] InputSpectrumRight;

    /// <summary>
    /// Encode the signal in the 32 bit signed format to send to the QA405
    /// </summary>
    /// <param name="left">Left channel data.</param>
    /// <param name="right">Right channel data.</param>
    /// <returns>Bytes to sent down to the QA405.</returns>
    public static byte[] PackInterleaved64(double[] left, double[] right)
    {
        // Both channels must have the same length, since each sample pair becomes one 8-byte
        // frame.
        if (left.Length != right.Length)
            throw new InvalidOperationException(Strings.Get(30666));

        // The encoded scale follows what NormalizeToPeak returns, not the caller's values.
        left = SignalExtensions.NormalizeToPeak(left);
        right = SignalExtensions.NormalizeToPeak(right);

        // Each frame is 4 bytes of left, then 4 bytes of right, lowest byte first. For example,
        // 1024 samples give 8192 bytes.
        byte[] BufAsBytes = new byte[(left.Length * 8)];
        byte[] leftBytes = EncodeInt32(left);
        byte[] rightBytes = EncodeInt32(right);

        for (int i = 0; i < left.Length; i++)
        {
            BufAsBytes[i * 8 + 0] = leftBytes[(i * 4) + 0];
            BufAsBytes[(i * 8) + 1] = leftBytes[(i * 4) + 1];
            BufAsBytes[(i * 8) + 2] = leftBytes[(i * 4) + 2];
            BufAsBytes[(i * 8) + 3] = leftBytes[(i * 4) + 3];

            BufAsBytes[(i * 8) + 4] = rightBytes[(i * 4) + 0];
            BufAsBytes[(i * 8) + 5] = rightBytes[(i * 4) + 1];
            BufAsBytes[(i * 8) + 6] = rightBytes[(i * 4) + 2];
            BufAsBytes[(i * 8) + 7] = rightBytes[(i * 4) + 3];
        }

        return BufAsBytes;
    }

    /// <summary>
    /// Encode the 16 bit signed format to send to QA403
    /// </summary>
    /// <param name="left">Left channel data.</param>
    /// <param name="right">Right channel data.</param>
    public static byte[] PackInterleaved32(double[] left, double[] right)
    {
        if (left.Length != right.Length)
            throw new InvalidOperationException(Strings.Get(30666));

        left = SignalExtensions.NormalizeToPeak(left);
        right = SignalExtensions.NormalizeToPeak(right);

        // Each frame is 2 bytes of left, then 2 bytes of right. For example, 1024 samples give
        // 4096 bytes.
        byte[] BufAsBytes = new byte[left.Length * 4];
        byte[] leftBytes = EncodeUpper16(left);
        byte[] rightBytes = EncodeUpper16(right);

        for (int i = 0; i < left.Length; i++)
        {
            BufAsBytes[i * 4 + 0] = leftBytes[(i * 2) + 0];
            BufAsBytes[(i * 4) + 1] = leftBytes[(i * 2) + 1];

            BufAsBytes[(i * 4) + 2] = rightBytes[(i * 2) + 0];
            BufAsBytes[(i * 4) + 3] = rightBytes[(i * 2) + 1];
        }

        return BufAsBytes;
    }

    /// <summary>
    /// Decode the signed 32 bit data received back from the QA405
    /// </summary>
    public static void UnpackInterleaved(byte[] BufAsBytes, out double[] left, out double[] right)
    {
        // Expects whole 8-byte frames: a little-endian Int32 for left, then one for right.
        left = new double[BufAsBytes.Length / 8];
        right = new double[BufAsBytes.Length / 8];

        for (int i = 0; i < BufAsBytes.Length; i += 8)
        {
            int leftAsInt = BufAsBytes[i + 0] + (BufAsBytes[i + 1] << 8) + (BufAsBytes[i + 2] << 16) + (BufAsBytes[i + 3] << 24);
            // A full-scale code of 2147483647 decodes to 0.5, not 1.0, because of the extra
            // division by 2.
            left[i / 8] = leftAsInt / 2147483647.0 / 2;

            int rightAsInt = BufAsBytes[i + 4] + (BufAsBytes[i + 5] << 8) + (BufAsBytes[i + 6] << 16) + (BufAsBytes[i + 7] << 24);
            right[i / 8] = rightAsInt / 2147483647.0 / 2;
        }
    }

    /// <summary>
    /// Encode a 32 bit signed audio buffer from doubles to byte format
    /// </summary>
    /// <param name="floatSamples">double samples.</param>
    /// <returns>Bytes to send out to the QA403</returns>
    private static byte[] EncodeInt32(double[] floatSamples)
    {
        byte[] bytes = new byte[floatSamples.Length * 4];

        for (int i = 0; i < floatSamples.Length; i++)
        {
            // Full scale is ±1.0, and the cast truncates toward zero. For example, 0.5 gives
            // 1073741823 (0x3FFFFFFF).
            int sample = (int)(floatSamples[i] * 2147483647); // scale between Int.MinVal and Int.MaxVal
            bytes[(i * 4) + 0] = (byte)(sample >> 0); // Get the lowest byte
            bytes[(i * 4) + 1] = (byte)(sample >> 8); // Second lowest byte
            bytes[(i * 4) + 2] = (byte)(sample >> 16); // Second highest byte
            bytes[(i * 4) + 3] = (byte)(sample >> 24); // Highest byte
        }

        return bytes;
    }

    /// <summary>
    /// Encode a 16 bit signed audio buffer from doubles to byte format for the QA403
    /// </summary>
    /// <param name="floatSamples">Audio in a double array.</param>
    /// <returns>Audio in 16 bit format.</returns>
    private static byte[] EncodeUpper16(double[] floatSamples)
    {
        byte[] bytes = new byte[floatSamples.Length * 2];

        for (int i = 0; i < floatSamples.Length; i++)
        {
            // Only the top 16 bits of the 32-bit code are kept, low byte first. For example, 0.5
            // gives 0x3FFFFFFF, so the bytes are 0xFF then 0x3F (16383).
            int sample = (int)(floatSamples[i] * 2147483647); // scale between Int.MinVal and Int.MaxVal
            bytes[(i * 2) + 0] = (byte)(sample >> 16); // Second highest byte
            bytes[(i * 2) + 1] = (byte)(sample >> 24); // Highest byte
        }

        return bytes;
    }
}
