using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// The main window. Builds the menu, the control panel, the result tiles, the graph
/// and the status bar, and brings up the analyzer and the REST server once it is shown
/// </summary>
internal partial class MainForm : Form
{
    // Port of the REST server, as the API documentation names it
    private const int RestApiPort = 9401;

    /// <summary>
    /// File for the local UI capture (LOCAL_UI_SETTINGS_DUMP on the command line)
    /// </summary>
    public static string UiCapturePath { get; set; }

    internal GraphView GraphDisplay;

    public MainForm()
    {
        InitializeComponent();

        AppState.MainWindow = this;

        // Data folders, log file, default files and command line flags
        AppFolders.EnsureDirectories();
        Log2.Initialize(Path.Combine(AppDefaults.LogFolder, "Log.txt"), LogLevel.Debug);
        AppFolders.CopyDefaultFiles();
        AppFolders.ProcessCommandLine();

        SplashForm splash = new SplashForm();
        splash.Show();
        splash.Refresh();

        // Defaults first, the settings of the last session are loaded once the panels exist
        AppState.AppSettings = new RalleTra.Settings();

        GraphDisplay = new GraphView();

        MainMenuBuilder.BuildMenu(this, menuStrip);
        StatusBarUi.InitializeStatusStrip();
        ResultsPanel.BuildLayout();
        GraphDisplay.InitializeChart(ResultsPanel.GetRightPanel());
        ControlPanelBuilder.Initialize(this, GraphDisplay);
        ControlPanelBuilder.BuildControlPanel(panelControlsLeft);
        AcquisitionController.Initialize(this, GraphDisplay);

        // Without a settings file, the defaults created above stay in force.
        if (File.Exists(AppDefaults.SettingsFilePath))
        {
            AcquisitionController.LoadSettings(AppDefaults.SettingsFilePath);
        }

        // Window position and size of the last session
        if (!AppState.AppSettings.AppSettings.Size.IsEmpty)
        {
            // Without Manual, CenterScreen would override the restored Location when the form is
            // first shown.
            StartPosition = FormStartPosition.Manual;
            Location = AppState.AppSettings.AppSettings.Location;
            Size = AppState.AppSettings.AppSettings.Size;
        }

        ControlPanelBuilder.LoadSettingsToUi(AppState.AppSettings);
        ResultsPanel.RefreshMeasurementList();
        AcquisitionController.FinishAcquisition();

        // Setting Size above raises Resize before this handler is attached.
        Shown += MainForm_Shown;
        Resize += MainForm_Resize;
        KeyDown += MainForm_KeyDown;
        FormClosing += MainForm_FormClosing;
    }

    // Open the analyzer, bring it up and start the REST server
    private async void MainForm_Shown(object sender, EventArgs e)
    {
        bool connected = AppState.Engine.Open();
        StatusBarUi.SetUsbState(connected);
        // The REST server starts only after device setup has finished, whether or not the analyzer
        // opened.
        await AcquisitionController.InitializeDeviceAsync(connected);

        new HttpApiServer().StartServer(RestApiPort);
    }

    private void MainForm_Resize(object sender, EventArgs e)
    {
        // Minimized, the tiles have no room to be laid out in
        if (WindowState != FormWindowState.Minimized)
        {
            ResultsPanel.ResizeListItems();
        }
    }

    // Ctrl+Shift+D shows the hidden Data and Debug menus
    private void MainForm_KeyDown(object sender, KeyEventArgs e)
    {
        // This works while a child control has focus, because the designer sets KeyPreview.
        if (e.Control && e.Shift && e.KeyCode == Keys.D)
        {
            MainMenuBuilder.dataMenu.Visible = true;
            MainMenuBuilder.debugMenu.Visible = true;
        }
    }

    private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Acquisition stops before the engine and the USB link are closed.
        AcquisitionController.StopAll();
        AppState.Engine.Close();
        UsbConnection.Disconnect();

        // When the window is maximized or minimized, RestoreBounds holds the normal-window bounds,
        // so the next start restores a normal window.
        Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
        AppState.AppSettings.AppSettings.Location = bounds.Location;
        AppState.AppSettings.AppSettings.Size = bounds.Size;
        AcquisitionController.SaveSettings(AppDefaults.SettingsFilePath);
    }
}
