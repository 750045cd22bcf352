/*
 * Fills both input channels with the same uniform noise in [-a, a], where a = 10^((level dBV +
 * 5.65) / 20), using a new Random on each call.
 */
using System;

internal static class NoiseGenerator
{
    public static void FillWhiteNoise(AcquisitionResult result)
    {
        var rand = new Random();

        var noiseAmp = Math.Pow(10, (result.Settings.SigGenWhiteNoiseAmpDbv + 5.65) / 20.0);

        for (var i = 0; i < result.InputLeft.Length; i++)
        {
            result.InputLeft[i] = (2.0 * rand.NextDouble() - 1) * noiseAmp;
            result.InputRight[i] = result.InputLeft[i];
        }
    }
}
