using System;

/// <summary>
/// A-weighting (IEC 61672-1) of a linear magnitude spectrum
/// </summary>
internal static class AWeightingCurve
{
    public static double[] ApplyWeighting(double[] data, double binWidth)
    {
        double[] result = SignalExtensions.Copy(data);
        for (int i = 0; i < data.Length; i++)
        {
            // Bin i lies at i * binWidth Hz. With a width of 10 Hz, bin 100 is 1 kHz and gets a
            // gain of about 1. Bin 0 gets gain 0.
            result[i] = data[i] * GetGain(i * binWidth);
        }
        return result;
    }

    /// <summary>
    /// Linear gain of the A curve at the given frequency, 1.0 at 1 kHz
    /// </summary>
    private static double GetGain(double freq)
    {
        double f2 = freq * freq;
        double ra = 12194.0 * 12194.0 * f2 * f2 /
            ((f2 + 20.6 * 20.6) * Math.Sqrt((f2 + 107.7 * 107.7) * (f2 + 737.9 * 737.9)) * (f2 + 12194.0 * 12194.0));
        // The +2 dB factor, about 1.259, lifts the raw curve from about -2 dB at 1 kHz to unity
        // there.
        return ra * Math.Pow(10.0, 2.0 / 20.0);
    }
}
