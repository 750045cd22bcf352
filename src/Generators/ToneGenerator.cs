using System;
using System.Linq;

internal static class ToneGenerator
{
    /// <summary>
    /// Fill the buffer with log-spaced tones from 20Hz up to 20kHz. The result is reused while
    /// the sample rate, bands per octave, level, bin count and grid rounding stay the same.
    /// </summary>
    public static void FillTone(double[] buffer, int sampleRate, int bandsPerOctave, double amplitude, bool roundToGrid, int binCount)
    {
        // Buffer length is not part of the cache key, so a repeat call with the same parameters
        // must pass a buffer no longer than the cached one.
        if ((sampleRate != state.sampleRate) ||
            (bandsPerOctave != state.bandsPerOctave) ||
            (amplitude != state.level) ||
            (binCount != state.sampleCount) ||
            (roundToGrid != state.roundToGrid))
        {
            // Save off state
            state.sampleRate = sampleRate;
            state.bandsPerOctave = bandsPerOctave;
            state.level = amplitude;
            state.sampleCount = binCount;
            state.roundToGrid = roundToGrid;

            // Clear our buffer
            Array.Clear(buffer, 0, buffer.Length);

            // We'll start at 20Hz
            double lowerFrequency = 20;

            // Frequency ratio between neighbouring bands
            double bandRatio = Math.Pow(2, 1.0 / bandsPerOctave);

            // Calculate how many bands there are in this frequency range
            int numerOfBands = (int)Math.Round(Math.Log(20000 / lowerFrequency, 2) * bandsPerOctave);

            // Calculate the amplitude we should use to generate aNumerOfBands nicely
            double generateAmplitude = amplitude - 10 * Math.Log10(numerOfBands);
            // Each band gets 1/N of the power. With 3 bands per octave over about 9.97 octaves
            // there are 30 bands, each 14.8 dB below the total, before RMS is turned into peak.
            double v = Math.Pow(10, generateAmplitude / 20) * Math.Sqrt(2.0);

            double f = lowerFrequency;

            // Iterate over all the bands
            Random random = new Random(0);
            // Random(0) gives the same phases on every call, so the output depends only on the
            // parameters. That keeps the cache valid and makes the result match FillToneCheckClip.
            for (int b = 0; b < numerOfBands; b++)
            {
                double phase = random.NextDouble() * 2 * Math.PI;

                double tmpF = f;
                if (roundToGrid)
                {
                    tmpF = SpectrumMath.RoundToGrid(f, sampleRate, binCount);
                }

                // Generate all the samples for that f
                for (int s = 0; s < buffer.Length; s++)
                {
                    buffer[s] += v * Math.Sin((2 * Math.PI * tmpF * s) / sampleRate + phase);
                }

                // Next frequency
                f *= bandRatio;

                // Done once we pass 20kHz
                if (f > 20000)
                {
                    // Generation ends at the loop bound or here, whichever comes first.
                    break;
                }
            }

            // The cache keeps a private copy, so later changes to the caller's buffer do not alter
            // cache hits.
            state.buffer = new double[buffer.Length];
            Array.Copy(buffer, state.buffer, buffer.Length);
        }
        else
        {
            // Use cached copy
            Array.Copy(state.buffer, buffer, buffer.Length);
        }
    }

    /// <summary>
    /// Fill the buffer with log-spaced tones from 20Hz up to 20kHz and report whether any sample exceeds full scale.
    /// </summary>
    public static void FillToneCheckClip(double[] buffer, int sampleRate, int bandsPerOctave, double amplitude, bool roundToGrid, int binCount, out bool bClipping)
    {
        for (int i = 0; i < buffer.Length; i++)
        {
            buffer[i] = 0;
        }

        // We'll start at 20Hz
        double lowerFrequency = 20;

        // Frequency ratio between neighbouring bands
        double bandRatio = Math.Pow(2, 1.0 / bandsPerOctave);

        // Calculate how many bands there are in this frequency range
        int numerOfBands = (int)Math.Round(Math.Log(20000 / lowerFrequency, 2) * bandsPerOctave);

        // Calculate the amplitude we should use to generate aNumerOfBands nicely
        double generateAmplitude = amplitude - 10 * Math.Log10(numerOfBands);

        // RMS to peak
        double v = Math.Pow(10, generateAmplitude / 20) * Math.Sqrt(2.0);

        double f = lowerFrequency;

        // Iterate over all the bands
        Random random = new Random(0);
        // This uses the same band plan and seed as FillTone, but it never reads or updates the
        // cache.
        for (int b = 0; b < numerOfBands; b++)
        {
            double phase = random.NextDouble() * 2 * Math.PI;

            double tmpF = f;
            if (roundToGrid)
            {
                tmpF = SpectrumMath.RoundToGrid(f, sampleRate, binCount);
            }

            // Generate all the samples for that f
            for (int s = 0; s < buffer.Length; s++)
            {
                buffer[s] += v * Math.Sin((2 * Math.PI * tmpF * s) / sampleRate + phase);
            }

            // Next frequency
            f *= bandRatio;

            // Done once we pass 20kHz
            if (f > 20000)
            {
                break;
            }
        }

        bClipping = false;
        for (int i = 0; i < buffer.Length; i++)
        {
            // Full scale is ±1.0.
            if (Math.Abs(buffer[i]) > 1)
            {
                bClipping = true;
                break;
            }
        }
    }

    /// <summary>
    /// One static instance serves all callers and holds only the last parameter set and its buffer.
    /// </summary>
    static ToneState state = new ToneState();

    private class ToneState
    {
        public int sampleRate;
        public int bandsPerOctave;
        public double level;
        public int sampleCount;
        public bool roundToGrid;
        public double[] buffer;
    }
}
