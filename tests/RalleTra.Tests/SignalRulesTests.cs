/*
 * Unit tests that call the signal helpers directly, without the window or server: sample
 * averaging, spectrum smoothing, sweep generation, multitone filling, the correction filter and
 * engineering unit parsing and formatting. Each test checks one rule with small hand-sized inputs
 * whose expected values can be worked out by hand. SampleHistory is static, so its capacity is
 * changed for one test and set back to 1 after the checks.
 */
using System;
using System.Linq;
using Xunit;

namespace RalleTra.Tests
{
    public class SignalRulesTests
    {
        [Fact]
        public void SampleHistoryAveragesOnlyTheLastCapacityPushes()
        {
            // With room for two, the third push drops the first, so the average is (3+5)/2 = 4 and
            // (20+30)/2 = 25.
            SampleHistory.SampleCapacity = 2;
            SampleHistory.ResetBuffers();
            SampleHistory.PushSamples(new double[] { 1, 10 }, new double[] { 0 });
            SampleHistory.PushSamples(new double[] { 3, 20 }, new double[] { 0 });
            SampleHistory.PushSamples(new double[] { 5, 30 }, new double[] { 0 });

            Assert.Equal(2, SampleHistory.SampleCount);
            Assert.Equal(new double[] { 4, 25 }, SampleHistory.GetFirstAverage());
            SampleHistory.SampleCapacity = 1;
        }

        [Fact]
        public void SmoothSpectrumAveragesAnOctaveBandAroundEachBin()
        {
            double[] data = { 0, 0, 0, 0, 8, 0, 0, 0, 0, 0 };
            // With the second argument at 1, the 8 at bin 4 is averaged over three bins, 8/3 ≈
            // 2.667, while bin 2 lies outside any band that reaches it; with 0 the data comes back
            // unchanged.
            double[] smoothed = SignalMath.SmoothSpectrum(data, 1, 0, 1);

            Assert.Equal(0, smoothed[2]);
            Assert.Equal(8.0 / 3, smoothed[4], 6);
            Assert.Equal(data, SignalMath.SmoothSpectrum(data, 0, 0, 1));
        }

        [Fact]
        public void LinearSweepEndsBelowHalfTheSampleRate()
        {
            double[] left = new double[4096], right = new double[4096];
            SignalGenerator.GenerateLinearSweep(ref left, ref right, 0, 4096, 48000, 4, 1);

            // near 21 kHz at the end: about 0.875 zero crossings per sample, not an alias near 6 kHz
            int crossings = Enumerable.Range(3840, 255).Count(i => Math.Sign(left[i]) != Math.Sign(left[i + 1]));
            Assert.InRange(crossings, 200, 255);
        }

        [Fact]
        public void MultitoneFollowsTheGridRoundingFlag()
        {
            double[] cached = new double[4096], fresh = new double[4096];
            ToneGenerator.FillTone(cached, 48000, 1, -10, true, 4096);
            // The same array is filled with the flag true and then false; matching a fresh fill
            // with false shows the second call follows the flag and not what the first left
            // behind.
            ToneGenerator.FillTone(cached, 48000, 1, -10, false, 4096);
            ToneGenerator.FillToneCheckClip(fresh, 48000, 1, -10, false, 4096, out bool _);

            Assert.Equal(fresh, cached);
        }

        [Fact]
        public void WindowedCorrectionFilterMatchesTheUnwindowedOne()
        {
            double[] reference = new double[4096], measured = new double[4096];
            reference[0] = 1;
            // The measured impulse is half the reference, so the correction is a flat gain of 2,
            // about 6 dB.
            measured[0] = 0.5;
            SpectrumMath.ComputeCorrectionFilter(-10, 48000, 0, reference, measured, out double[] magnitude, out double[] phase);
            SpectrumMath.ComputeCorrectionFilter(-10, 48000, 0.01, reference, measured, out double[] windowed, out double[] windowedPhase);

            Assert.Equal(magnitude.Length, windowed.Length);
            Assert.Equal(phase.Length, windowedPhase.Length);
            // Windowing with 0.01 must keep the magnitude at bin 100 the same to two decimals in
            // dB.
            Assert.Equal(SignalExtensions.ToDecibels(magnitude[100]), SignalExtensions.ToDecibels(windowed[100]), 2);
            // the centered impulse is half the length late: the phase turns by pi from bin to bin
            Assert.Equal(Math.PI, Math.Abs(windowedPhase[1]), 6);
        }

        [Fact]
        public void UnitSuffixesScaleParsedValuesAndFormattingRounds()
        {
            Assert.True(Utils.EngineeringFormat.TryParseUnits("12k", out double value));
            Assert.Equal(12000, value, 9);
            Assert.True(Utils.EngineeringFormat.TryParseUnits("3 Mega", out value));
            Assert.Equal(3e6, value, 9);
            Assert.True(Utils.EngineeringFormat.TryParseUnits("5m", out value));
            Assert.Equal(0.005, value, 9);
            Assert.True(Utils.EngineeringFormat.TryParseShortUnits("5m", out value));
            Assert.Equal(0.005, value, 9);
            // The short form keeps case apart: lower m scales by a thousandth, while 5M is read as
            // plain 5.
            Assert.True(Utils.EngineeringFormat.TryParseShortUnits("5M", out value));
            Assert.Equal(5, value, 9);

            // Three significant digits with an exponent that is a multiple of 3: 45600 becomes
            // 45.6 E3.
            Assert.Equal("113 E0", Utils.EngineeringFormat.FormatSignificant(113, 3));
            Assert.Equal("45.6 E3", Utils.EngineeringFormat.FormatSignificant(45600, 3));
        }
    }
}
