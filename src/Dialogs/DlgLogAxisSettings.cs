using System.Windows.Forms;

namespace RalleTra
{
    /// <summary>
    /// Options of the Log X axis button: start and stop frequency of the logarithmic frequency axis
    /// </summary>
    public class DlgLogAxisSettings : AutobuildUi.DlgObjectEdit
    {
        private class AxisLimits
        {
            [Autobuild(Index = 0, DisplayText = "Start frequency (Hz)", FormatString = "0.##", MinValue = 1, MaxValue = 96000)]
            public double StartFreq = AppState.AppSettings.LogStartFreq;

            [Autobuild(Index = 1, DisplayText = "Stop frequency (Hz)", FormatString = "0.##", MinValue = 0, MaxValue = 96000, MustBeGreaterThanIndex = 0)]
            public double StopFreq = AppState.AppSettings.LogStopFreq;
        }

        private AxisLimits limits;

        public DlgLogAxisSettings() : this(new AxisLimits())
        {
        }

        private DlgLogAxisSettings(AxisLimits limits) : base("Logarithmic Frequency Axis", limits, "")
        {
            this.limits = limits;
        }

        /// <summary>
        /// Store the accepted values; the active preset follows at once when its axis is logarithmic
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                AppState.AppSettings.LogStartFreq = limits.StartFreq;
                AppState.AppSettings.LogStopFreq = limits.StopFreq;
                if (AppState.AppSettings.UiSettings.GetActivePreset().XScaleType == ScaleType.Log)
                {
                    AppState.AppSettings.UiSettings.GetActivePreset().XMin = limits.StartFreq;
                    AppState.AppSettings.UiSettings.GetActivePreset().XMax = limits.StopFreq;
                }
            }
            base.OnFormClosed(e);
        }
    }
}
