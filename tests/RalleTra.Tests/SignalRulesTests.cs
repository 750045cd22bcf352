using Xunit;

namespace RalleTra.Tests
{
    public class SignalRulesTests
    {
        [Fact]
        public void SampleHistoryAveragesOnlyTheLastCapacityPushes()
        {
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
            double[] smoothed = SignalMath.SmoothSpectrum(data, 1, 0, 1);

            Assert.Equal(0, smoothed[2]);
            Assert.Equal(8.0 / 3, smoothed[4], 6);
            Assert.Equal(data, SignalMath.SmoothSpectrum(data, 0, 0, 1));
        }
    }
}
