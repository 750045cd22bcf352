/*
 * Lets the user change two distortion display flags. A DisplaySettings object copies the current
 * values from AppState when it is created, the base dialog edits it, and the values are written
 * back only when the dialog closes with OK.
 */
using System.Windows.Forms;
using RalleTra;

/// <summary>
/// Options of the THD+N measurement button: what the distortion measurements show
/// </summary>
internal class DisplayDialog : AutobuildUi.DlgObjectEdit
{
    private class DisplaySettings
    {
        [Autobuild(Index = 0, DisplayText = "Mark the fundamental on the graph")]
        public bool DisplayFundMarker = AppState.AppSettings.DisplayFundMarker;

        [Autobuild(Index = 1, DisplayText = "Show the N+D measurement")]
        public bool ShowNpDMeasurement = AppState.AppSettings.ShowNpDMeasurement;
    }

    private DisplaySettings display;

    public DisplayDialog() : this(new DisplaySettings())
    {
    }

    /// <summary>
    /// The one settings instance is given to the base for editing and kept here, so OnFormClosed
    /// reads the edited values.
    /// </summary>
    private DisplayDialog(DisplaySettings display) : base("Distortion Display", display, "")
    {
        this.display = display;
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // Any other result, such as Cancel, leaves AppState unchanged.
        if (DialogResult == DialogResult.OK)
        {
            AppState.AppSettings.DisplayFundMarker = display.DisplayFundMarker;
            AppState.AppSettings.ShowNpDMeasurement = display.ShowNpDMeasurement;
        }
        base.OnFormClosed(e);
    }
}
