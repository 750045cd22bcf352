using System.Windows.Forms;

namespace RalleTra
{
    /// <summary>
    /// Options of the Lin X axis button: start and stop frequency of the linear frequency axis
    /// </summary>
    public class DlgLinAxisSettings : AutobuildUi.DlgObjectEdit
    {
        private class AxisLimits
        {
            [Autobuild(Index = 0, DisplayText = "Start frequency (Hz)", FormatString = "0.##", MinValue = 0, MaxValue = 96000)]
            public double StartFreq = AppState.AppSettings.LinStartFreq;

            [Autobuild(Index = 1, DisplayText = "Stop frequency (Hz)", FormatString = "0.##", MinValue = 0, MaxValue = 96000, MustBeGreaterThanIndex = 0)]
            public double StopFreq = AppState.AppSettings.LinStopFreq;
        }

        private AxisLimits limits;

        public DlgLinAxisSettings() : this(new AxisLimits())
        {
        }

        private DlgLinAxisSettings(AxisLimits limits) : base("Linear Frequency Axis", limits, "")
        {
            this.limits = limits;
        }

        /// <summary>
        /// Store the accepted values; the active preset follows at once when its axis is linear
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                AppState.AppSettings.LinStartFreq = limits.StartFreq;
                AppState.AppSettings.LinStopFreq = limits.StopFreq;
                if (AppState.AppSettings.UiSettings.GetActivePreset().XScaleType == ScaleType.Linear)
                {
                    AppState.AppSettings.UiSettings.GetActivePreset().XMin = limits.StartFreq;
                    AppState.AppSettings.UiSettings.GetActivePreset().XMax = limits.StopFreq;
                }
            }
            base.OnFormClosed(e);
        }
    }
}
