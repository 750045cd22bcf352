/*
 * Edits the single FpIs2Width setting. A new StreamFormat copies the current value and is handed
 * to the DlgObjectEdit base. On close, the value is written back to AppSettings only when the
 * dialog result is OK.
 */
using System.Windows.Forms;

namespace RalleTra
{
    /// <summary>
    /// Options of the Monitor button: sample width of the stream sent to the analyzer while monitoring
    /// </summary>
    public class DlgMonitorSettings : AutobuildUi.DlgObjectEdit
    {
        private class StreamFormat
        {
            /// <summary>
            /// The attribute lists 16 and 32 as the valid widths.
            /// </summary>
            [Autobuild(Index = 0, DisplayText = "Monitor stream sample width (bits)", ValidInts = new int[] { 16, 32 })]
            public int FpIs2Width = AppState.AppSettings.FpIs2Width;
        }

        private StreamFormat format;

        public DlgMonitorSettings() : this(new StreamFormat())
        {
        }

        private DlgMonitorSettings(StreamFormat format) : base("Monitor Settings", format, "")
        {
            this.format = format;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                AppState.AppSettings.FpIs2Width = format.FpIs2Width;
            }
            base.OnFormClosed(e);
        }
    }
}
