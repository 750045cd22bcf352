using System;
using System.Linq;

internal static class SignalMath
{
    /// <summary>
    /// Move a frequency up by the given number of octaves
    /// </summary>
    public static double ScaleUp(double value, double octaves)
    {
        return value * Math.Pow(2, octaves);
    }

    /// <summary>
    /// Move a frequency down by the given number of octaves
    /// </summary>
    public static double ScaleDown(double value, double octaves)
    {
        return value * Math.Pow(2, -octaves);
    }

    /// <summary>
    /// Average each bin over a band of the given width in octaves centered on it
    /// </summary>
    public static double[] SmoothSpectrum(double[] data, double octaves, int option, double binWidth)
    {
        // Widths up to 1/97 octave mean no smoothing. The clone lets callers change the result
        // without altering data.
        if (octaves <= 1.0 / SmoothingDivisor)
        {
            return (double[])data.Clone();
        }

        double[] result = new double[data.Length];

        for (int i = 0; i < data.Length; i++)
        {
            double frequency = i * binWidth;
            // At 1 octave, frequency 1000 spans about 707 to 1414; with binWidth 10 that averages
            // bins 71 up to, not including, 141.
            double lowerFrequency = ScaleDown(frequency, octaves / 2);
            double upperFrequency = ScaleUp(frequency, octaves / 2);

            int startBin = (int)Math.Max(Math.Round(lowerFrequency / binWidth), 0);
            int endBin = (int)Math.Min(Math.Round(upperFrequency / binWidth), data.Length - 1);

            // Bin 0 has a zero-width band and no bins to average, so it keeps its own value.
            result[i] = data[i];

            double sum = 0;
            int count = 0;
            for (int k = startBin; k < endBin; k++)
            {
                sum += data[k];
                count++;
            }

            if (count > 0)
            {
                result[i] = sum / count;
            }
        }

        return result;
    }

    public static int SmoothingDivisor = 97;
}
