/*
 * Holds application-wide defaults in static fields that the static constructor fills once, before
 * any of them is first read. File paths are built under an AppData folder inside the user's
 * documents folder. Fields marked readonly can only be set there. The others keep these values
 * only until some other code reassigns them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

internal class AppDefaults
{
    public static string DataRootName;
    public static readonly int ExpectedFirmwareVersion;
    public static string AppDataFolder;
    public static string ConfigFolder;
    public static string LogFolder;
    public static string ExportFolder;
    public static string DefaultFileName;
    public static string DefaultFilesFolder;
    public static string CalibrationFolder;
    public static string SettingsFilePath;
    public static int FftLength;
    public static int SampleRate;
    public static int MinBufferSize;
    public static int MaxBufferSize;
    public static int MinGeneratorLevelDbv;
    public static int NoiseGenHeadroomDb;
    public static int MinFrequencyHz;
    public static int ChirpOctaves;
    public static int ChirpOctaves192k;
    public static Keys PanModifierKey;
    public static Keys ZoomModifierKey;
    public static readonly string PrimaryLabel;
    public static readonly string SecondaryLabel;
    public static readonly string TertiaryLabel;
    public static int MinorTickCount;
    public static int RetryDelay;
    public static int TriggerToneMs;
    public static readonly Color PassColor;
    public static readonly Color WarningColor;
    public static readonly Color FailColor;

    /// <summary>
    /// All members are static, so an instance carries no state of its own.
    /// </summary>
    public AppDefaults()
    {
    }

    static AppDefaults()
    {
        // Environment.SpecialFolder.Personal resolves to the current user's Documents folder on
        // Windows, so every path below is per user.
        string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        DataRootName = "RalleTra_GeneratorBufferStructures.json";
        ExpectedFirmwareVersion = 42;
        AppDataFolder = Path.Combine(docs, "AppData");
        // ConfigFolder, LogFolder, ExportFolder, DefaultFilesFolder and CalibrationFolder each
        // hold the full path of a file, for example Documents\AppData\Config.xml.
        ConfigFolder = Path.Combine(AppDataFolder, "Config.xml");
        LogFolder = Path.Combine(AppDataFolder, "Log.txt");
        ExportFolder = Path.Combine(AppDataFolder, "Export.csv");
        DefaultFileName = "Default.xml";
        DefaultFilesFolder = Path.Combine(AppDataFolder, DefaultFileName);
        CalibrationFolder = Path.Combine(AppDataFolder, "Calibration.xml");
        SettingsFilePath = Path.Combine(AppDataFolder, "Settings.xml");
        // These are powers of two: FftLength is 4096, MinBufferSize is 1024 and MaxBufferSize is
        // 1048576.
        FftLength = (int)Math.Pow(2, 12);
        SampleRate = 48000;
        MinBufferSize = (int)Math.Pow(2, 10);
        MaxBufferSize = (int)Math.Pow(2, 20);
        MinGeneratorLevelDbv = -120;
        NoiseGenHeadroomDb = 20;
        MinFrequencyHz = 1;

        // Octaves spanned by the expo chirp, which ends at fs/2
        ChirpOctaves = 10;
        // For the 48000 Hz SampleRate the chirp ends at 24000 Hz, and 10 octaves below that it
        // starts near 24000 / 1024 ≈ 23.4 Hz.
        ChirpOctaves192k = 12;

        PanModifierKey = Keys.Alt;
        ZoomModifierKey = Keys.Control;
        PrimaryLabel = "METERDATA";
        SecondaryLabel = "GENDATA";
        TertiaryLabel = "WELCOME";

        MinorTickCount = 8;
        RetryDelay = 10;
        TriggerToneMs = 50;

        PassColor = Color.LawnGreen;
        WarningColor = Color.Orange;
        FailColor = Color.Red;
    }
}
