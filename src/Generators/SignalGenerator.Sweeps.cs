/*
 * Writes test sweeps into paired left and right buffers, putting the same value in both channels
 * from index preBuf onward. GenerateSweep forwards an acquisition's buffers and settings to the
 * exponential sweep, which also reports its length as a fraction of the buffer and flags a sweep
 * constant below one.
 */
using System;

internal static partial class SignalGenerator
{
    public static void GenerateSweep(AcquisitionResult result, out double windowLength, out bool lowChirpFreq)
    {
        GenerateExpSweep(ref result.InputLeft, ref result.InputRight, result.Settings.PreBuf, result.Settings.BufferSize,
            result.Settings.SampleRate, result.Settings.SigGenExpoChirpAmpDbv, out windowLength, out lowChirpFreq);
    }

    public static void GenerateExpSweep(ref double[] left, ref double[] right,
        int preBuf, int bufferSize, int sampleRate,
        double amplitude, out double windowLength, out bool lowChirpFreq)
    {
        lowChirpFreq = false;

        if (left.Length != right.Length)
        {
            throw new InvalidOperationException(@"Output buffer sizes differ");
        }

        // Uses a separate octave count at 192 kHz; ratio is 2^octaves.
        var exponent = sampleRate == 192000 ? AppDefaults.ChirpOctaves192k : AppDefaults.ChirpOctaves;
        var ratio = Math.Pow(2, exponent);
        double t = (int)(bufferSize * 0.75);
        // c is floor(t / (2 * ratio * ln ratio)); with a 65536 buffer and 10 octaves, t = 49152
        // and c = 3. When c is 0, lowChirpFreq is set.
        var c = (int)(Math.PI / ratio * t / Math.Log(ratio) / (2 * Math.PI));

        if (c < 1)
        {
            lowChirpFreq = true;
        }

        var logRatio = Math.Log(Math.Pow(2, exponent));
        var phaseScale = c * 2.0 * Math.PI;
        // In that example the length is 42587 samples and windowLength is about 0.65; with c = 0
        // only one zero sample is written. Buffers must hold preBuf plus length.
        double length = (int)(c * ratio * Math.Log(ratio) * 2) + 1;
        windowLength = length / bufferSize;

        var ampl = Math.Sqrt(2) * Math.Pow(10, amplitude / 20);
        for (var i = 0; i < length; i++)
        {
            var phase = phaseScale * Math.Exp(i / length * logRatio);
            left[i + preBuf] = ampl * Math.Sin(phase);
            right[i + preBuf] = ampl * Math.Sin(phase);
        }
    }

    public static void GenerateLogSweep(ref double[] left, ref double[] right,
        int preBuf, int bufferSize, int sampleRate,
        double amplitude, out double windowLength)
    {
        if (left == null || right == null)
        {
            throw new InvalidOperationException(@"Output buffer is missing");
        }

        if (left.Length != right.Length)
        {
            throw new InvalidOperationException(@"Left buffer size does not match right buffer size");
        }

        // Fills round(0.75 * bufferSize) samples with a phase that grows exponentially from 0.
        var t = Math.Round(bufferSize * 0.75);
        var phi = 20000.0 / sampleRate * Math.PI;
        var psi = 24000.0 / sampleRate * Math.PI;
        windowLength = t / bufferSize;

        var c = phi * t / Math.Log(psi / phi);
        for (var i = 0; i < t; i++)
        {
            var phase = c * (Math.Exp(i / t * Math.Log(psi / phi)) - 1);
            var value = amplitude * Math.Sin(phase);
            left[i + preBuf] = value;
            right[i + preBuf] = value;
        }
    }

    public static void GenerateLinearSweep(ref double[] left, ref double[] right,
        int preBuf, int bufferSize, int sampleRate, int octaves,
        double amplitude)
    {
        if (left == null || right == null)
        {
            throw new InvalidOperationException(@"Output buffer is missing");
        }

        if (left.Length != right.Length)
        {
            throw new InvalidOperationException(@"Left buffer size does not match right buffer size");
        }

        // Frequency climbs linearly from fmax / 2^octaves to 0.4375 * sampleRate; at 48000 Hz that
        // is 21000 Hz, and 10 octaves give about 20.5 Hz as the start.
        var fmax = sampleRate * 0.4375;
        var fmin = fmax / Math.Pow(2, octaves);
        var step = (fmax - fmin) / bufferSize;

        for (var i = 0; i < bufferSize; i++)
        {
            var frequency = fmin + i * step;
            var phase = 2 * Math.PI * (fmin + frequency) / 2 * i / sampleRate;
            var value = amplitude * Math.Sin(phase);
            left[i + preBuf] = value;
            right[i + preBuf] = value;
        }
    }
}
