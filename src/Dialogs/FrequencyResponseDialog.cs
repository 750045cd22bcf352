/*
 * Edits the settings of the swept frequency response measurement. ChirpSettings copies the current
 * values from AppState on creation, and on OK closing they are written back. Two values are
 * translated on the way: the smoothing denominator and the mask file, which is shown as a bare
 * file name.
 */
using System.IO;
using System.Windows.Forms;
using RalleTra;

/// <summary>
/// Options of the Expo Chirp generator button: the swept frequency response measurement
/// </summary>
internal class FrequencyResponseDialog : AutobuildUi.DlgObjectEdit
{
    private class ChirpSettings
    {
        [Autobuild(Index = 0, DisplayText = "Chirp level (dBV)", FormatString = "0.0", MinValue = -120, MaxValue = 18)]
        public double AmpDbv = AppState.AppSettings.AcqSettings.SigGenExpoChirpAmpDbv;

        /// <summary>
        /// Window length is limited to 0 to 0.01 s; 0 turns it off.
        /// </summary>
        [Autobuild(Index = 1, DisplayText = "Window (s, 0 = off)", FormatString = "0.####", MinValue = 0, MaxValue = 0.01)]
        public double WindowSec = AppState.AppSettings.AcqSettings.FrWindowSec;

        /// <summary>
        /// A stored value equal to SignalMath.SmoothingDivisor is shown as 0 ("off"), and any other
        /// value is shown as stored.
        /// </summary>
        [Autobuild(Index = 2, DisplayText = "Octave smoothing 1/N (0 = off), N =", MinValue = 0, MaxValue = 96)]
        public int SmoothingDenominator = AppState.AppSettings.FrSmoothingOctavesDenominator == SignalMath.SmoothingDivisor ? 0 : AppState.AppSettings.FrSmoothingOctavesDenominator;

        [Autobuild(Index = 3, DisplayText = "Right channel is the reference")]
        public bool UseRightChannelAsReference = AppState.AppSettings.FrUseRightChannelAsReference;

        [Autobuild(Index = 4, DisplayText = "Show limit mask pass/fail")]
        public bool DisplayMaskPassFail = AppState.AppSettings.FrDisplayMaskPassFail;

        /// <summary>
        /// Only the file name is shown; the folder is dropped here and added back on save.
        /// </summary>
        [Autobuild(Index = 5, DisplayText = "Limit mask file", IsFileName = true)]
        public string MaskFile = Path.GetFileName(AppState.AppSettings.FrMaskFile);
    }

    private ChirpSettings chirp;

    public FrequencyResponseDialog() : this(new ChirpSettings())
    {
    }

    private FrequencyResponseDialog(ChirpSettings chirp) : base("Frequency Response", chirp, "")
    {
        this.chirp = chirp;
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        if (DialogResult == DialogResult.OK)
        {
            AppState.AppSettings.AcqSettings.SigGenExpoChirpAmpDbv = chirp.AmpDbv;
            AppState.AppSettings.AcqSettings.FrWindowSec = chirp.WindowSec;
            // Reverses the mapping at load: 0 is stored as SignalMath.SmoothingDivisor, and a
            // value such as 6 is stored as 6.
            AppState.AppSettings.FrSmoothingOctavesDenominator = chirp.SmoothingDenominator == 0 ? SignalMath.SmoothingDivisor : chirp.SmoothingDenominator;
            AppState.AppSettings.FrUseRightChannelAsReference = chirp.UseRightChannelAsReference;
            AppState.AppSettings.FrDisplayMaskPassFail = chirp.DisplayMaskPassFail;
            // An empty name stays empty; any other name is placed in AppDefaults.AppDataFolder, so
            // a file chosen elsewhere is stored with that folder instead of its own.
            AppState.AppSettings.FrMaskFile = chirp.MaskFile == "" ? "" : Path.Combine(AppDefaults.AppDataFolder, chirp.MaskFile);
        }
        base.OnFormClosed(e);
    }
}
