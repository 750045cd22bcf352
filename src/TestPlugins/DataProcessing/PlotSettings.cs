namespace RalleTra.TestPlugins.DataProcessing
{
    /// <summary>
    /// Parameters of the Auto Level Control bands that DlgGraph draws around its traces
    /// </summary>
    public class PlotSettings
    {
        /// <summary>
        /// Half width of the bands in standard deviations around the mean of the traces
        /// </summary>
        public double StdDevFactor = 3;

        /// <summary>
        /// Width of the moving average over the bands, in points
        /// </summary>
        public int PointCount = 1;

        /// <summary>
        /// Largest and smallest distance of each band from the envelope of the traces, in dB
        /// </summary>
        public double MaxValue = 3;
        /// <summary>
        /// MinValue must not exceed MaxValue. SettingsForm rejects Apply otherwise.
        /// </summary>
        public double MinValue = 0.5;

        /// <summary>
        /// Frequency span of the bands
        /// </summary>
        public double StartFrequency = 20;
        /// <summary>
        /// StartFrequency must be below StopFrequency. SettingsForm enforces this on Apply.
        /// </summary>
        public double StopFrequency = 20000;
    }
}
