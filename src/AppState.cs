/*
 * Holds process-wide mutable state as static fields that any code can read and write: settings,
 * the current acquisition result, the analyzer device, the main window, the mode, status flags,
 * device identifiers and the visualizer list.
 */
using RalleTra.Visualizers;
using System.Collections.Generic;

// Our global variables

internal static class AppState
{
    /// <summary>
    /// AppSettings and MainWindow stay null until something assigns them.
    /// </summary>
    internal static RalleTra.Settings AppSettings;

    internal static AcquisitionResult CurrentResult = new AcquisitionResult();

    internal static AnalyzerDevice Engine = new AnalyzerDevice();

    internal static MainForm MainWindow;

    internal static AppMode Mode = default(AppMode);

    internal static bool IsUiDesignMode = false;
    internal static bool IsSingleTestMode = false;
    internal static bool IsCancelMode = false;

    internal static uint FirmwareVersion = 0;
    internal static uint SerialNumber = 0;

    internal static bool IsRecording = false;

    internal static bool IsCalibrated = false;

    internal static bool IsUpdatingFirmware = false;

    internal static List<RalleTra.Visualizers.IVisualizer> Visualizers = new List<RalleTra.Visualizers.IVisualizer>();
}
