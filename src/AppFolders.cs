/*
 * Prepares the app's folders and start-up options. EnsureDirectories creates whichever of the six
 * AppDefaults folders are missing. CopyDefaultFiles seeds DefaultFilesFolder from the install
 * directory without overwriting anything. ProcessCommandLine turns recognized arguments into
 * AppState flags or a MainForm capture path. CopyDefaultFiles writes into a folder that
 * EnsureDirectories creates, so it must run after it; otherwise the copy throws and the error is
 * only logged.
 */
using System;
using System.IO;
using System.Windows.Forms;

internal static class AppFolders
{
    public static void EnsureDirectories()
    {
        bool exists;

        // Directory.CreateDirectory also builds missing parent folders and does nothing for an
        // existing folder, so the Exists checks only skip a redundant call.
        exists = Directory.Exists(AppDefaults.AppDataFolder);
        // If the directory doesn't exist then create it.
        if (!exists)
        {
            Directory.CreateDirectory(AppDefaults.AppDataFolder);
        }
        exists = Directory.Exists(AppDefaults.ConfigFolder);
        if (!exists)
        {
            Directory.CreateDirectory(AppDefaults.ConfigFolder);
        }
        if (!Directory.Exists(AppDefaults.LogFolder))
        {
            Directory.CreateDirectory(AppDefaults.LogFolder);
        }
        if (!Directory.Exists(AppDefaults.ExportFolder))
        {
            Directory.CreateDirectory(AppDefaults.ExportFolder);
        }
        if (!Directory.Exists(AppDefaults.DefaultFilesFolder))
        {
            Directory.CreateDirectory(AppDefaults.DefaultFilesFolder);
        }
        if (!Directory.Exists(AppDefaults.CalibrationFolder))
        {
            Directory.CreateDirectory(AppDefaults.CalibrationFolder);
        }
    }

    /// <summary>
    /// Copies all files from the default files folder under the install directory
    /// to the default file folder
    /// </summary>
    public static void CopyDefaultFiles()
    {
        // Plain concatenation relies on BaseDirectory ending with a separator. DefaultFileName is
        // used here as a folder name under the install directory.
        string sourcePath = AppDomain.CurrentDomain.BaseDirectory + AppDefaults.DefaultFileName;
        string targetPath = AppDefaults.DefaultFilesFolder;

        DirectoryInfo d = new DirectoryInfo(sourcePath);

        try
        {
            // A missing source folder makes GetFiles throw, which is caught below and only logged.
            // A failure on one file also stops the remaining copies.
            FileInfo[] Files = d.GetFiles();
            foreach (FileInfo file in Files)
            {
                string destFile = Path.Combine(targetPath, file.Name);
                // Existing files are left alone, so edited copies survive restarts.
                if (!File.Exists(destFile))
                    file.CopyTo(destFile, false);
            }
        }
        catch (Exception ex)
        {
            Log2.WriteLineAt(LogLevel.Error, "Error copying ini file:" + ex.Message, ConsoleColor.White);
        }

    }

    public static void ProcessCommandLine()
    {
        // Starts at 1 because element 0 of GetCommandLineArgs is the program itself. Arguments are
        // upper-cased first, so matching ignores case.
        int i = 1;
        while (i < Environment.GetCommandLineArgs().Length)
        {
            if (Environment.GetCommandLineArgs()[i].ToUpper() == "LOCAL_UI_SETTINGS_DUMP")
            {
                // DateTime.ToString follows the current culture, so slashes, colons and spaces are
                // all replaced. For example, a time part 10:15:30 becomes 10-15-30.
                DateTime now = DateTime.Now;
                string s = now.ToString();
                // Make the date suitable for a file name too
                MainForm.UiCapturePath = s.Replace("/", "-");
                MainForm.UiCapturePath = MainForm.UiCapturePath.Replace(":", "-");
                MainForm.UiCapturePath = MainForm.UiCapturePath.Replace(" ", "-");

                // Put it into the well known directory
                MainForm.UiCapturePath = Path.Combine(AppDefaults.ConfigFolder, MainForm.UiCapturePath + ".json");

                // Tell the user
                MessageBox.Show("Press OK to generate a local UI \n capture in:\n", "Create UI Snap", MessageBoxButtons.OK);
            }
            if (Environment.GetCommandLineArgs()[i].ToUpper() == "UI_DESIGN")
            {
                AppState.IsUiDesignMode = true;
                MessageBox.Show("UI design mode is now enabled", "Mode Status", MessageBoxButtons.OK);
            }
            if (Environment.GetCommandLineArgs()[i].ToUpper() == "QA402_SINGLE_TEST_MODE")
            {
                AppState.IsSingleTestMode = true;
                MessageBox.Show("See console.", "FreqTest In Progress", MessageBoxButtons.OK);
            }
            if (Environment.GetCommandLineArgs()[i].ToUpper() == "CANCEL_MODE")
            {
                AppState.IsCancelMode = true;
                MessageBox.Show("Cancel mode is now enabled", "Mode Status", MessageBoxButtons.OK);
            }
            if (Environment.GetCommandLineArgs()[i].ToUpper() == "FULL_DUMP_MODE")
            {
                Log2.LogLine("Full dump mode is enabled");
                Log2.LogLine("Local UI settings dump is enabled");
                Log2.LogLine("FW Upgrades enabled");
                Log2.LogLine("EQ enabled");
                Log2.LogLine("Logging enabled");
            }
            i++;
        }
    }
}
