/*
 * Edits the level and the tones per octave of the multitone generator. The values are copied from
 * AppState.AppSettings.AcqSettings into a MultitoneSettings object when the dialog is built. The
 * base dialog edits that object, and closing with OK writes both values back.
 */
using System.Windows.Forms;

namespace RalleTra
{
    /// <summary>
    /// Options of the Multitone generator button: level and tone spacing of the multitone signal
    /// </summary>
    public class DlgGenMultitone : AutobuildUi.DlgObjectEdit
    {
        private class MultitoneSettings
        {
            /// <summary>
            /// The attribute declares the allowed range, −120 to 18 dBV, shown with one decimal.
            /// </summary>
            [Autobuild(Index = 0, DisplayText = "Level (dBV)", FormatString = "0.0", MinValue = -120, MaxValue = 18)]
            public double AmpDbv = AppState.AppSettings.AcqSettings.SigGenMultitoneAmpDbv;

            [Autobuild(Index = 1, DisplayText = "Tones per octave", MinValue = 1, MaxValue = 48)]
            public int TonesPerOctave = AppState.AppSettings.AcqSettings.SigGenMultitoneTonesPerOctave;
        }

        private MultitoneSettings multitone;

        public DlgGenMultitone() : this(new MultitoneSettings())
        {
        }

        /// <summary>
        /// This is the same instance the base edits, so the field sees the user's input.
        /// </summary>
        private DlgGenMultitone(MultitoneSettings multitone) : base("Multitone Generator", multitone, "")
        {
            this.multitone = multitone;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The values are stored only on OK.
            if (DialogResult == DialogResult.OK)
            {
                AppState.AppSettings.AcqSettings.SigGenMultitoneAmpDbv = multitone.AmpDbv;
                AppState.AppSettings.AcqSettings.SigGenMultitoneTonesPerOctave = multitone.TonesPerOctave;
            }
            base.OnFormClosed(e);
        }
    }
}
