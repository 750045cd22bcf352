/*
 * Builds the main window's menu bar and handles its commands: settings load and save, data import
 * and export, screenshots, firmware upload, calibration, device dumps, help pages, and plugin
 * tests and visualizers. All menu items live in static fields that exist before BuildMenu runs;
 * BuildMenu must be called once first, because it stores the form and strip that OnExit, the test
 * runner and visualizers use, and it attaches most click handlers. The Tests and Visualizers
 * submenus are filled by reflection when they open, and their click handlers read a class name
 * back out of the item text. lastTestClass and lastImageDirectory carry state between clicks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using RalleTra;
using RalleTra.TestPlugins.PlotLib;
using RalleTra.Visualizers;

internal static class MainMenuBuilder {
    private static MainForm mainForm;
    private static MenuStrip menuStrip;

    public static void BuildMenu(MainForm form, MenuStrip strip) {
        mainForm = form;
        menuStrip = strip;
        // Every caption comes from Strings.Get, so the menu text depends only on the string table.
        menuStrip.Text = Strings.Get(59373);
        // Sets the top-level order of the bar. The item objects come from the static field
        // initializers, which have already run by the time this static method executes.
        menuStrip.Items.AddRange(new ToolStripItem[]{fileMenu, editMenu, visualizersMenu, testsMenu, helpMenu, dataMenu, debugMenu});
        fileMenu.Text = Strings.Get(59280);
        // The screenshot entry is created inline with its handler. exitItem already got its
        // handler in its field initializer, so it gets no Click hookup here.
        fileMenu.DropDownItems.AddRange(new ToolStripItem[]{loadSettingsItem, saveSettingsItem, new ToolStripSeparator(), resetSettingsItem, new ToolStripSeparator(), exportMenu, importMenu, new ToolStripSeparator(), new ToolStripMenuItem(Strings.Get(59293), null, new EventHandler(SaveScreenshot)), fileExtraItem, exitItem});
        loadSettingsItem.Click += new EventHandler(OnLoadSettings);
        saveSettingsItem.Click += new EventHandler(OnSaveSettings);
        resetSettingsItem.Click += new EventHandler(OnResetSettings);
        exportMenu.DropDownItems.AddRange(new ToolStripItem[]{new ToolStripMenuItem(Strings.Get(59279), null, new EventHandler(OnSaveFrequencySeries)), new ToolStripMenuItem(Strings.Get(59303), null, new EventHandler(OnSaveTimeSeries)), new ToolStripMenuItem(Strings.Get(58450), null, new EventHandler(OnExportCalibration)), new ToolStripMenuItem(Strings.Get(58486), null, new EventHandler(OnGenerateTestWave)), new ToolStripMenuItem(Strings.Get(58397), null, new EventHandler(OnSaveMeasurementWave))});
        importMenu.DropDownItems.AddRange(new ToolStripItem[]{new ToolStripMenuItem(Strings.Get(58419), null, new EventHandler(OnOpenSeries)), new ToolStripMenuItem(Strings.Get(58414), null, new EventHandler(OnLoadWave))});
        // The edit menu holds a single submenu, added here, so the next line can reach it as
        // DropDownItems[0].
        editMenu.DropDownItems.AddRange(new ToolStripItem[]{new ToolStripMenuItem(Strings.Get(58590))});
        ((ToolStripMenuItem)editMenu.DropDownItems[0]).DropDownItems.AddRange(new ToolStripItem[]{new ToolStripMenuItem(Strings.Get(58615), null, new EventHandler(CopyScreenshot640)), new ToolStripMenuItem(Strings.Get(58602), null, new EventHandler(CopyScreenshot800)), new ToolStripMenuItem(Strings.Get(58509), null, new EventHandler(CopyScreenshot1200))});
        visualizersMenu.Text = Strings.Get(58529);
        // Visualizers and Tests attach one handler to the whole dropdown, not one per item,
        // because their items are made at run time when the menu opens.
        visualizersMenu.DropDownOpening += new EventHandler(OnVisualizersMenuOpening);
        visualizersMenu.DropDownItemClicked += new ToolStripItemClickedEventHandler(OnVisualizerItemClicked);
        testsMenu.Text = Strings.Get(58709);
        testsMenu.DropDownOpening += new EventHandler(OnTestsMenuOpening);
        testsMenu.DropDownItemClicked += new ToolStripItemClickedEventHandler(OnTestsItemClicked);
        helpMenu.Text = Strings.Get(30509);
        helpMenu.DropDownItems.AddRange(new ToolStripItem[]{new ToolStripMenuItem(Strings.Get(58693), null, new EventHandler(OnSaveReportTemplate)), new ToolStripMenuItem(Strings.Get(58727), null, new EventHandler(OnOpenWebsite)), new ToolStripMenuItem(Strings.Get(58651), null, new EventHandler(OpenDocumentation)), new ToolStripMenuItem(Strings.Get(58636), null, new EventHandler(OnOpenSupportPage)), new ToolStripMenuItem(Strings.Get(58683), null, new EventHandler(OnShowAbout))});
        dataMenu.Text = Strings.Get(58668);
        dataMenu.DropDownItems.AddRange(new ToolStripItem[]{new ToolStripMenuItem(Strings.Get(58666), null, new EventHandler(ThrowTestError)), new ToolStripMenuItem(Strings.Get(58842), null, new EventHandler(OnShowDumpFile)), new ToolStripMenuItem(Strings.Get(58878), null, new EventHandler(OnShowDeviceDump)), new ToolStripMenuItem(Strings.Get(58769), null, new EventHandler(OnShowTestButtons)), new ToolStripMenuItem(Strings.Get(58756), null, new EventHandler(OnResetEngine)), new ToolStripMenuItem(Strings.Get(58808), null, new EventHandler(OnUploadFirmwareFile)), new ToolStripMenuItem(Strings.Get(57932), null, new EventHandler(OnUploadEmbeddedFirmware))});
        debugMenu.Text = Strings.Get(57962);
        debugMenu.DropDownItems.AddRange(new ToolStripItem[]{erasePageItem, calibrateItem, new ToolStripMenuItem(Strings.Get(57874), null, new EventHandler(OnRunPageChecks))});
        erasePageItem.Text = Strings.Get(57860);
        erasePageItem.Click += new EventHandler(OnErasePage);
        calibrateItem.Text = Strings.Get(57905);
        calibrateItem.Click += new EventHandler(OnCalibrate);
        // The data and debug menus are built in full but start hidden. They are internal, so other
        // code in the assembly can make them visible.
        dataMenu.Visible = false;
        debugMenu.Visible = false;
    }

    private static void SaveScreenshot(object sender, EventArgs e) {
        // The saved image is always captured at width 800, whatever the window size was before.
        Bitmap image = CaptureScreenshot(800);
        SaveFileDialog dialog = new SaveFileDialog();
        dialog.CheckPathExists = true;
        dialog.Filter = Strings.Get(57889);
        dialog.OverwritePrompt = true;
        dialog.AddExtension = true;
        // An empty lastImageDirectory means no image has been saved yet this session, so the
        // dialog starts in the app data folder.
        if (lastImageDirectory != "") {
            dialog.InitialDirectory = lastImageDirectory;
        } else {
            dialog.InitialDirectory = AppDefaults.AppDataFolder;
        }
        if (dialog.ShowDialog() != DialogResult.OK) {
            return;
        }
        // Remembers the chosen folder only after OK, so a cancel leaves the previous folder in
        // place.
        lastImageDirectory = Path.GetDirectoryName(dialog.FileName);
        string extension = Path.GetExtension(dialog.FileName);
        // The extension is compared exactly against three resource strings, giving JPEG, PNG or
        // BMP in that order.
        if (extension == Strings.Get(58107)) {
            image.Save(dialog.FileName, ImageFormat.Jpeg);
            return;
        }
        if (extension == Strings.Get(58080)) {
            image.Save(dialog.FileName, ImageFormat.Png);
            return;
        }
        if (extension == Strings.Get(58093)) {
            image.Save(dialog.FileName, ImageFormat.Bmp);
            return;
        }
        // Any other extension, or none, gets the PNG extension string appended to the base name,
        // and the image is saved as PNG.
        dialog.FileName = Path.Combine(Path.GetDirectoryName(dialog.FileName), Path.GetFileNameWithoutExtension(dialog.FileName) + Strings.Get(58080));
        image.Save(dialog.FileName, ImageFormat.Png);
    }

    private static Bitmap CaptureScreenshot(int width) {
        // Resizes the live main window so the panels lay out for the requested width. For example,
        // 800 gives a window 1235 wide. The window keeps that width after the capture.
        AppState.MainWindow.Width = width + 435;
        Panel leftPanel = ResultsPanel.GetLeftPanel();
        // Each panel is rendered into its own bitmap at client size, and its child controls are
        // then painted over it.
        Bitmap leftImage = new Bitmap(leftPanel.ClientSize.Width, leftPanel.ClientSize.Height);
        leftPanel.DrawToBitmap(leftImage, leftPanel.ClientRectangle);
        DrawChildren(leftPanel, leftImage);
        Panel rightPanel = ResultsPanel.GetRightPanel();
        Bitmap rightImage = new Bitmap(rightPanel.ClientSize.Width, rightPanel.ClientSize.Height);
        rightPanel.DrawToBitmap(rightImage, rightPanel.ClientRectangle);
        DrawChildren(rightPanel, rightImage);
        // The panels are stacked: left on top, right below it. The result takes the left image's
        // width, so if the right panel is wider, its extra columns are cut off.
        Bitmap result = new Bitmap(leftImage.Width, leftImage.Height + rightImage.Height);
        using (Graphics graphics = Graphics.FromImage(result)) {
            graphics.DrawImage(leftImage, 0, 0);
            graphics.DrawImage(rightImage, 0, leftImage.Height);
        }
        // The two partial bitmaps are freed here. The combined bitmap belongs to the caller.
        leftImage.Dispose();
        rightImage.Dispose();
        return result;
    }

    // Mono's DrawToBitmap paints the control alone: each visible child is painted at its place, with its own children
    private static void DrawChildren(Control parent, Bitmap image) {
        using (Graphics graphics = Graphics.FromImage(image)) {
            // Walks the children from the last index to the first. In WinForms, index 0 is the
            // front of the z-order, so back-most children are painted first and front ones end up
            // on top.
            for (int i = parent.Controls.Count - 1; i >= 0; i--) {
                Control child = parent.Controls[i];
                // Hidden children are skipped, and so are zero-sized ones, because a Bitmap cannot
                // be created with a zero dimension.
                if (!child.Visible || child.Width == 0 || child.Height == 0) {
                    continue;
                }
                using (Bitmap childImage = new Bitmap(child.Width, child.Height)) {
                    child.DrawToBitmap(childImage, new Rectangle(0, 0, child.Width, child.Height));
                    // Recursion paints grandchildren into the child's bitmap before that bitmap is
                    // placed at the child's Left/Top offset in the parent.
                    DrawChildren(child, childImage);
                    graphics.DrawImage(childImage, child.Left, child.Top);
                }
            }
        }
    }

    private static void OnSaveTimeSeries(object sender, EventArgs e) {
        SeriesExporter.SaveTimeSeries(AppState.CurrentResult);
    }

    private static void OnExportCalibration(object sender, EventArgs e) {
        // Calibration export is only allowed when Weighting is 0. Any other value shows a message
        // and opens no form.
        if (AppState.AppSettings.Weighting != 0) {
            MessageBox.Show(Strings.Get(58090));
            return;
        }
        CalibrationExportForm form = new CalibrationExportForm(AppState.CurrentResult);
        form.ShowDialog();
    }

    private static void OnGenerateTestWave(object sender, EventArgs e) {
        TestWaveForm form = new TestWaveForm();
        form.DescriptionLabel.Text = Strings.Get(58192);
        if (form.ShowDialog() != DialogResult.OK) {
            return;
        }
        SaveFileDialog dialog = new SaveFileDialog();
        dialog.InitialDirectory = AppDefaults.AppDataFolder;
        dialog.Filter = Strings.Get(58365);
        dialog.OverwritePrompt = true;
        // The values are read after the form closes with OK, so they are the user's final choices.
        double level = Convert.ToDouble(form.LevelInput.Value);
        int bufferSize = Convert.ToInt32(form.BufferSizeBox.SelectedValue);
        int sampleRate = Convert.ToInt32(form.SampleRateBox.SelectedValue);
        // The suggested file name uses integer division, which truncates. A 44100 rate gives 44, a
        // 65536 buffer gives 64, and a PreBuf of 8192 gives 8. The level is passed unchanged.
        dialog.FileName = string.Format(Strings.Get(58261), new object[]{sampleRate / 1000, bufferSize / 1024, AppState.AppSettings.AcqSettings.PreBuf / 1024, level});
        if (dialog.ShowDialog() == DialogResult.OK) {
            // The wave is only written if both dialogs return OK. Cancelling either one does
            // nothing.
            SeriesExporter.GenerateTestWave(dialog.FileName, level, bufferSize, sampleRate);
        }
    }

    private static void OnSaveMeasurementWave(object sender, EventArgs e) {
        MeasurementForm form = new MeasurementForm();
        if (form.ShowDialog() == DialogResult.OK) {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.InitialDirectory = AppDefaults.AppDataFolder;
            dialog.Filter = Strings.Get(58365);
            // The default name is built from static MeasurementForm values, while the impulse
            // written comes from this form instance.
            dialog.FileName = string.Format(Strings.Get(58279), MeasurementForm.SmoothingOrder, MeasurementForm.ReferenceLevel);
            dialog.OverwritePrompt = true;
            if (dialog.ShowDialog() == DialogResult.OK) {
                SeriesExporter.SaveWaveFile(dialog.FileName, form.Impulse);
            }
        }
    }

    private static void OnSaveFrequencySeries(object sender, EventArgs e) {
        SeriesExporter.SaveFrequencySeries(AppState.CurrentResult);
    }

    private static void OnOpenSeries(object sender, EventArgs e) {
        AcquisitionResult result = null;
        // OpenSeriesFile fills result through ref and returns whether it succeeded. On false, the
        // current result and display stay as they were.
        if (SeriesExporter.OpenSeriesFile(ref result)) {
            AppState.CurrentResult = result;
            // The order is the same as after a live acquisition: spectra, then capture, then
            // finish. OnLoadWave repeats this order.
            AcquisitionController.ProcessSpectra(null, AppState.AppSettings.AcqSettings, result);
            AcquisitionController.ProcessCapture(null);
            AcquisitionController.FinishAcquisition();
        }
    }

    private static void OnLoadWave(object sender, EventArgs e) {
        OpenFileDialog dialog = new OpenFileDialog();
        AcquisitionResult result = null;
        dialog.Filter = Strings.Get(57457);
        // Because of short-circuit evaluation, LoadWaveFile only runs after the dialog returns OK.
        if (dialog.ShowDialog() == DialogResult.OK && SeriesExporter.LoadWaveFile(dialog.FileName, ref result)) {
            AppState.CurrentResult = result;
            AcquisitionController.ProcessSpectra(null, AppState.AppSettings.AcqSettings, result);
            AcquisitionController.ProcessCapture(null);
            AcquisitionController.FinishAcquisition();
        }
    }

    private static void OnResetEngine(object sender, EventArgs e) {
        AppState.Engine.Reset();
    }

    private static async void OnUploadEmbeddedFirmware(object sender, EventArgs e) {
        // The firmware image is read from an embedded resource. If the resource is missing, the
        // method returns without logging anything.
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Strings.Get(4673))) {
            if (stream == null) {
                return;
            }
            // The buffer is sized from the stream length, so the whole resource is expected in one
            // Read call.
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            // The Progress object is created on the UI thread, so ReportFirmwareVersion callbacks
            // run there even though Upload reports from a pool thread.
            Progress<string> progress = new Progress<string>(ReportFirmwareVersion);
            // Upload runs on the thread pool so the UI stays responsive. Its success flag is
            // logged from inside the task.
            await Task.Run(() => {
                bool uploaded = AppState.Engine.Upload(data, progress);
                Log2.LogLine(string.Format(Strings.Get(5294), uploaded));
            });
            // This log line runs after the await, back on the UI thread, once the upload task has
            // finished.
            Log2.LogLine(Strings.Get(4720));
        }
    }

    private static async void OnUploadFirmwareFile(object sender, EventArgs e) {
        OpenFileDialog dialog = new OpenFileDialog();
        dialog.InitialDirectory = AppDefaults.AppDataFolder;
        dialog.Filter = Strings.Get(60318);
        if (dialog.ShowDialog() != DialogResult.OK) {
            return;
        }
        Progress<string> progress = new Progress<string>(ReportFirmwareVersion);
        await Task.Run(() => {
            // Both the file read and the upload run inside the task, so neither blocks the UI. The
            // upload result is not used.
            byte[] data = File.ReadAllBytes(dialog.FileName);
            AppState.Engine.Upload(data, progress);
        });
    }

    private static void ReportFirmwareVersion(string version) {
        StatusBarUi.SetStatus(StatusStripEnum.FwVersion, version);
    }

    private static void OnResetSettings(object sender, EventArgs e) {
        // Settings are reset first so the control panel reloads the default values. An empty
        // result and a cleared display follow.
        AcquisitionController.ResetSettingsOnUiThread();
        ControlPanelBuilder.LoadSettingsToUi(AppState.AppSettings);
        AppState.CurrentResult = new AcquisitionResult();
        AcquisitionController.ClearDisplay();
        AcquisitionController.FinishAcquisition();
    }

    private static void OnSaveSettings(object sender, EventArgs e) {
        SaveFileDialog dialog = new SaveFileDialog();
        dialog.InitialDirectory = AppDefaults.AppDataFolder;
        dialog.Filter = Strings.Get(57448);
        if (dialog.ShowDialog() == DialogResult.OK) {
            AcquisitionController.SaveSettings(dialog.FileName);
        }
    }

    private static void OnLoadSettings(object sender, EventArgs e) {
        OpenFileDialog dialog = new OpenFileDialog();
        dialog.InitialDirectory = AppDefaults.AppDataFolder;
        dialog.CheckFileExists = true;
        dialog.Filter = Strings.Get(57448);
        // The settings are only applied when the dialog returns OK and LoadSettings returns true.
        if (dialog.ShowDialog() == DialogResult.OK && AcquisitionController.LoadSettings(dialog.FileName)) {
            // Input range and sample rate are sent to the hardware only when the USB link is up.
            // Otherwise only the UI is refreshed from the loaded settings.
            if (UsbConnection.IsConnected) {
                AcquisitionController.SetMaxInput(AppState.AppSettings.AcqSettings.MaxInput, true, true);
                AcquisitionController.ChangeSampleRate(AppState.AppSettings.AcqSettings.SampleRate);
            }
            ControlPanelBuilder.LoadSettingsToUi(AppState.AppSettings);
            AcquisitionController.FinishAcquisition();
        }
    }

    private static void OnShowTestButtons(object sender, EventArgs e) {
        DlgTestButtons form = new DlgTestButtons();
        form.Show();
    }

    private static void OnErasePage(object sender, EventArgs e) {
        // Does nothing without an open engine, and nothing unless the user answers Yes to the
        // confirmation.
        if (!AppState.Engine.IsOpen) {
            return;
        }
        if (MessageBox.Show(Strings.Get(57399), Strings.Get(57547), MessageBoxButtons.YesNo) != DialogResult.Yes) {
            return;
        }
        // A 512-byte buffer with every byte set to 255 is written to flash page 0.
        byte[] page = new byte[512];
        ArrayHelpers.Fill<byte>(page, 255);
        AppState.Engine.WriteFlashPage(0u, page);
    }

    private static async void OnCalibrate(object sender, EventArgs e) {
        if (!AppState.Engine.IsOpen) {
            MessageBox.Show(Strings.Get(60348));
            return;
        }
        DlgCalibrationEntry entry = new DlgCalibrationEntry();
        CalibrationRunner.ClearAll();
        // Replaces the user's current settings with a fresh Settings object. Generator 1 is set to
        // 0 dBV at 1000 Hz and enabled, and playback starts before the entry dialog appears.
        AppState.AppSettings = new Settings();
        AppState.AppSettings.AcqSettings.SigGen1AmpDbv = 0d;
        AppState.AppSettings.AcqSettings.SigGen1FreqHz = 1000d;
        AppState.AppSettings.AcqSettings.RoundFreqs = true;
        AppState.AppSettings.AcqSettings.SigGen1Enabled = true;
        AcquisitionController.StartPlayback(null);
        if (entry.ShowDialog() == DialogResult.OK) {
            // a calibration that fails its checks keeps the one in the analyzer
            if (await CalibrationRunner.RunCalibrationAsync(SignalExtensions.ToDecibels(entry.LeftVolts), SignalExtensions.ToDecibels(entry.RightVolts))) {
                CalibrationRunner.SendCommand(entry.HwRev, entry.BuildRev);
            }
            // StopAll runs on every path after the dialog: twice after OK, once after a cancel.
            AcquisitionController.StopAll();
            MessageBox.Show(Strings.Get(59477));
        }
        AcquisitionController.StopAll();
    }

    private static async void OnRunPageChecks(object sender, EventArgs e) {
        if (!AppState.Engine.IsOpen) {
            MessageBox.Show(Strings.Get(60348));
            return;
        }
        // The serial number is formatted with a resource format string and passed to the checks.
        // The boolean result chooses between two message boxes.
        if (await PageChecks.RunChecksAsync(AppState.SerialNumber.ToString(Strings.Get(5315)))) {
            MessageBox.Show(Strings.Get(59466));
        } else {
            MessageBox.Show(Strings.Get(59513));
        }
    }

    private static void OnExit(object sender, EventArgs e) {
        mainForm.Close();
    }

    private static void OnSaveReportTemplate(object sender, EventArgs e) {
        SaveFileDialog dialog = new SaveFileDialog();
        dialog.FileName = Strings.Get(57596);
        dialog.InitialDirectory = AppDefaults.AppDataFolder;
        dialog.Filter = Strings.Get(57582);
        if (dialog.ShowDialog() != DialogResult.OK) {
            return;
        }
        StringBuilder text = new StringBuilder();
        // The template is a fixed sequence of resource lines. Line id 15708 repeats between
        // groups.
        text.AppendLine(Strings.Get(57487));
        text.AppendLine(Strings.Get(57671));
        text.AppendLine(Strings.Get(57617));
        text.AppendLine(Strings.Get(15708));
        text.AppendLine(Strings.Get(57654));
        text.AppendLine(Strings.Get(57637));
        text.AppendLine(Strings.Get(15708));
        text.AppendLine(Strings.Get(57836));
        text.AppendLine(Strings.Get(57791));
        text.AppendLine(Strings.Get(15708));
        text.AppendLine(Strings.Get(61019));
        text.AppendLine(Strings.Get(60929));
        text.AppendLine(Strings.Get(61117));
        text.AppendLine(Strings.Get(61275));
        text.AppendLine(Strings.Get(61282));
        text.AppendLine(Strings.Get(61233));
        // WriteAllText overwrites the file if it exists. The dialog's default overwrite prompt
        // appears first.
        File.WriteAllText(dialog.FileName, text.ToString());
    }

    private static void OnOpenWebsite(object sender, EventArgs e) {
        // A failure to launch is caught, and a message box is shown instead of an exception.
        // OnOpenSupportPage does the same.
        try {
            Process.Start(Strings.Get(61407));
        } catch {
            MessageBox.Show(Strings.Get(61409), Strings.Get(19923), MessageBoxButtons.OK);
        }
    }

    private static void OnOpenSupportPage(object sender, EventArgs e) {
        try {
            Process.Start(Strings.Get(60509));
        } catch {
            MessageBox.Show(Strings.Get(60516), Strings.Get(19923), MessageBoxButtons.OK);
        }
    }

    private static void OnShowAbout(object sender, EventArgs e) {
        // The IDs start at zero, so when no device is connected neither can equal the nonzero
        // constants compared below.
        uint hardwareId = 0u;
        uint firmwareId = 0u;
        try {
            DlgHelp dialog = new DlgHelp(false);
            StringBuilder text = new StringBuilder();
            text.AppendLine(Strings.Get(60628));
            text.AppendLine(Strings.Get(60617) + Assembly.GetExecutingAssembly().GetName().Version.ToString(2));
            string version = Strings.Get(14388);
            if (UsbConnection.IsConnected) {
                // Register 16 holds the raw firmware version. An odd value adds a note, a match
                // with ExpectedFirmwareVersion adds another note, and the low bit is cleared for
                // display. For example, raw 7 is shown as 6 with the odd-value note.
                uint rawVersion = UsbConnection.ReadRegister(16);
                string oddNote = Utils.IsOdd(rawVersion) ? Strings.Get(60665) : "";
                string defaultNote = (long)rawVersion == AppDefaults.ExpectedFirmwareVersion ? Strings.Get(60642) : "";
                version = string.Format(Strings.Get(60651), Utils.ClearLowBit(rawVersion), oddNote, defaultNote);
            }
            text.AppendLine(Strings.Get(60575) + version);
            if (UsbConnection.IsConnected) {
                hardwareId = UsbConnection.ReadRegister(27);
                firmwareId = UsbConnection.ReadRegister(28);
            }
            // Registers 27 and 28 are shown in the resource hex format. When each equals its fixed
            // constant, it gets the same note as the expected firmware version.
            text.AppendLine(Strings.Get(60554) + (UsbConnection.IsConnected ? hardwareId.ToString(Strings.Get(12642)) : Strings.Get(14388)) + (hardwareId == 1073741888u ? Strings.Get(60642) : ""));
            text.AppendLine(Strings.Get(60602) + (UsbConnection.IsConnected ? firmwareId.ToString(Strings.Get(12642)) : Strings.Get(14388)) + (firmwareId == 44260099u ? Strings.Get(60642) : ""));
            text.AppendLine(Strings.Get(60586) + (UsbConnection.IsConnected ? UsbConnection.ReadRegister(29).ToString(Strings.Get(12642)) : Strings.Get(14388)));
            text.AppendLine(Strings.Get(14388));
            text.AppendLine(Strings.Get(60759));
            text.AppendLine(Strings.Get(60696));
            text.AppendLine(Strings.Get(14388));
            // Flash pages 0 through 3 are read and printed as hex strings, with the separator
            // string removed from BitConverter's output.
            text.AppendLine(Strings.Get(60885) + BitConverter.ToString(AppState.Engine.ReadFlashPage(0u)).Replace(Strings.Get(64038), string.Empty));
            text.AppendLine(Strings.Get(60927) + BitConverter.ToString(AppState.Engine.ReadFlashPage(1u)).Replace(Strings.Get(64038), string.Empty));
            text.AppendLine(Strings.Get(60823) + BitConverter.ToString(AppState.Engine.ReadFlashPage(2u)).Replace(Strings.Get(64038), string.Empty));
            text.AppendLine(Strings.Get(60815) + BitConverter.ToString(AppState.Engine.ReadFlashPage(3u)).Replace(Strings.Get(64038), string.Empty));
            dialog.SetText(text.ToString());
            dialog.ShowDialog();
        } catch (Exception) {
            MessageBox.Show(Strings.Get(60839), Strings.Get(59973), MessageBoxButtons.OK);
        }
    }

    private static void OnShowDumpFile(object sender, EventArgs e) {
        // Reads a fixed file path from the string table. There is no try block, so read errors
        // propagate from the click handler.
        byte[] data = File.ReadAllBytes(Strings.Get(60022));
        DataViewForm form = new DataViewForm();
        form.ShowBytes(data);
        form.Show();
    }

    private static void OnShowDeviceDump(object sender, EventArgs e) {
        DataViewForm form = new DataViewForm();
        // The device log is read synchronously on the UI thread before the form is shown.
        byte[] data = AppState.Engine.ReadLog();
        form.ShowBytes(data);
        form.Show();
    }

    private static void OnTestsItemClicked(object sender, ToolStripItemClickedEventArgs e) {
        // The dropdown is hidden first so it is closed while the chosen action runs.
        testsMenu.HideDropDown();
        string text = e.ClickedItem.Text;
        // The three fixed labels are checked first. Any other text is treated as a test class
        // entry.
        if (text == AppDefaults.PrimaryLabel) {
            new DlgGraph(){Owner = mainForm}.Show(mainForm);
            return;
        }
        if (text == AppDefaults.SecondaryLabel) {
            // The secondary label reruns the last test class. If no test has run yet,
            // lastTestClass is empty and nothing happens.
            if (lastTestClass != "") {
                TestRunner.RunTestsAsync(lastTestClass, mainForm, new Action<string>(StatusBarUi.SetTestStats));
            }
            return;
        }
        if (text == AppDefaults.TertiaryLabel) {
            try {
                Process.Start(Strings.Get(60003));
            } catch {
                MessageBox.Show(Strings.Get(59962), Strings.Get(19923), MessageBoxButtons.OK);
            }
            return;
        }
        // The class name is the text between the first '[' and ']'. For example, "Noise [Thd]"
        // splits into "Noise ", "Thd" and "", so parts[1] is "Thd". Text without a bracket, or an
        // empty bracket, does nothing.
        string[] parts = text.Split(new char[]{'[', ']'});
        if (parts.Length > 1 && parts[1] != "") {
            // The class is remembered before it runs, so the secondary label and ReloadPlugin can
            // repeat it.
            lastTestClass = parts[1];
            TestRunner.RunTestsAsync(lastTestClass, mainForm, new Action<string>(StatusBarUi.SetTestStats));
        }
    }

    private static void OnTestsMenuOpening(object sender, EventArgs e) {
        // The menu is built only once, on the first opening. Later openings keep the existing
        // items, so test classes added afterward will not appear.
        if (testsMenu.DropDownItems.Count != 0) {
            return;
        }
        testsMenu.DropDownItems.Add(AppDefaults.PrimaryLabel, null, null);
        testsMenu.DropDownItems.Add(new ToolStripSeparator());
        testsMenu.DropDownItems.Add(AppDefaults.SecondaryLabel, null, null);
        testsMenu.DropDownItems.Add(new ToolStripSeparator());
        foreach (string className in TestRunner.GetTestClassNames()) {
            // The type name is built from resource strings around the class name, in the executing
            // assembly. A null from CreateInstance means no matching type, and that name is logged
            // instead of listed.
            ITestClass test = (ITestClass)Assembly.GetExecutingAssembly().CreateInstance(Strings.Get(10152) + className + Strings.Get(9307) + className);
            if (test != null) {
                // The item text must keep the class name as the first bracketed piece, because
                // OnTestsItemClicked recovers it by splitting on '[' and ']'.
                testsMenu.DropDownItems.Add(test.GetMenuName() + Strings.Get(60099) + className + Strings.Get(60111));
            } else {
                Log2.LogLine(Strings.Get(60105) + className);
            }
        }
        // Strings.Get(64038) is added as a normal text item, so it can be clicked and then passes
        // through the bracket check in the click handler.
        testsMenu.DropDownItems.Add(Strings.Get(64038));
        testsMenu.DropDownItems.Add(AppDefaults.TertiaryLabel);
    }

    private static void OnVisualizersMenuOpening(object sender, EventArgs e) {
        // Unlike Tests, this menu is cleared and rebuilt on every opening from the currently
        // loaded assemblies.
        visualizersMenu.DropDownItems.Clear();
        // Collects the names of every concrete IVisualizer type across all loaded assemblies. The
        // list is then sorted, so items appear in name order.
        List<string> names = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(assembly => assembly.GetTypes())
            .Where(type => typeof(IVisualizer).IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract)
            .Select(type => type.Name)
            .ToList();
        names.Sort();
        foreach (string name in names) {
            // Only the simple name is kept, so a type is listed only if the executing assembly can
            // create it under the resource prefix plus that name. A null result is skipped
            // silently.
            IVisualizer visualizer = (IVisualizer)Assembly.GetExecutingAssembly().CreateInstance(Strings.Get(60159) + name);
            if (visualizer != null) {
                visualizersMenu.DropDownItems.Add(visualizer.GetMenuName() + Strings.Get(60099) + name + Strings.Get(60111));
            }
        }
    }

    private static void OnVisualizerItemClicked(object sender, ToolStripItemClickedEventArgs e) {
        string text = e.ClickedItem.Text;
        // Only one visualizer may run at a time. While the list is not empty, any click shows a
        // message and starts nothing.
        if (AppState.Visualizers.Count > 0) {
            MessageBox.Show(Strings.Get(60138));
            return;
        }
        string[] parts = text.Split(new char[]{'[', ']'});
        if (parts[1] != "") {
            try {
                // The instance is created under the same prefix used when building the menu. It is
                // added to AppState.Visualizers only after Start returns without throwing, and any
                // exception is shown with its message.
                IVisualizer visualizer = (IVisualizer)Assembly.GetExecutingAssembly().CreateInstance(Strings.Get(60159) + parts[1]);
                visualizer.Start(mainForm);
                AppState.Visualizers.Add(visualizer);
            } catch (Exception ex) {
                MessageBox.Show(Strings.Get(60239) + ex.Message);
            }
        }
    }

    /// <summary>
    /// Reruns the last test class chosen from the Tests menu. Nothing runs if no class has been
    /// chosen yet.
    /// </summary>
    public static void ReloadPlugin() {
        if (lastTestClass != "") {
            TestRunner.RunTestsAsync(lastTestClass, mainForm, new Action<string>(StatusBarUi.SetTestStats));
        }
    }

    /// <summary>
    /// Export, import and tests are switched off and on together. EnableMenus restores exactly
    /// these three.
    /// </summary>
    public static void DisableMenus() {
        exportMenu.Enabled = false;
        importMenu.Enabled = false;
        testsMenu.Enabled = false;
    }

    public static void EnableMenus() {
        exportMenu.Enabled = true;
        importMenu.Enabled = true;
        testsMenu.Enabled = true;
    }

    private static void CopyScreenshot640(object sender, EventArgs e) {
        // The three copy commands differ only in the width passed to CaptureScreenshot, and each
        // one resizes the main window.
        Clipboard.SetImage(CaptureScreenshot(640));
    }

    private static void CopyScreenshot800(object sender, EventArgs e) {
        Clipboard.SetImage(CaptureScreenshot(800));
    }

    private static void CopyScreenshot1200(object sender, EventArgs e) {
        Clipboard.SetImage(CaptureScreenshot(1200));
    }

    private static void OpenDocumentation(object sender, EventArgs e) {
        Process.Start(Strings.Get(60401));
    }

    private static void ThrowTestError(object sender, EventArgs e) {
        // Throws on every click. The exception leaves this click handler.
        throw new CalibrationException(Strings.Get(60399));
    }

    private static ToolStripMenuItem fileMenu = new ToolStripMenuItem(Strings.Get(59280));
    private static ToolStripMenuItem loadSettingsItem = new ToolStripMenuItem(Strings.Get(60181));
    private static ToolStripMenuItem saveSettingsItem = new ToolStripMenuItem(Strings.Get(60166));
    private static ToolStripMenuItem resetSettingsItem = new ToolStripMenuItem(Strings.Get(60215));
    private static ToolStripMenuItem exportMenu = new ToolStripMenuItem(Strings.Get(60196));
    private static ToolStripMenuItem importMenu = new ToolStripMenuItem(Strings.Get(60203));
    private static ToolStripMenuItem fileExtraItem = new ToolStripMenuItem(Strings.Get(60378));
    private static ToolStripMenuItem exitItem = new ToolStripMenuItem(Strings.Get(60366), null, new EventHandler(OnExit));
    private static ToolStripMenuItem visualizersMenu = new ToolStripMenuItem();
    private static ToolStripMenuItem testsMenu = new ToolStripMenuItem();
    private static ToolStripMenuItem editMenu = new ToolStripMenuItem(){Text = Strings.Get(60404)};
    private static ToolStripMenuItem helpMenu = new ToolStripMenuItem();
    /// <summary>
    /// Internal, unlike the other items, so code outside this class can reach the hidden data and
    /// debug menus.
    /// </summary>
    internal static ToolStripMenuItem dataMenu = new ToolStripMenuItem();
    internal static ToolStripMenuItem debugMenu = new ToolStripMenuItem();
    private static ToolStripMenuItem erasePageItem = new ToolStripMenuItem();
    private static ToolStripMenuItem calibrateItem = new ToolStripMenuItem();
    /// <summary>
    /// An empty string means no test class has been chosen yet. Both the secondary Tests item and
    /// ReloadPlugin check for this.
    /// </summary>
    private static string lastTestClass = "";
    /// <summary>
    /// An empty string means no screenshot has been saved yet, so SaveScreenshot starts in the app
    /// data folder.
    /// </summary>
    private static string lastImageDirectory = "";
}
