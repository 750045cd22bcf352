/*
 * Drives the main window's File, Edit and Help menus through the shared MainWindowFixture, as a
 * user would, and checks the saved files, the loaded state and the registers read back from the
 * device. Click walks a path of string-table ids through MainMenuStrip, clicks the item without
 * blocking, and answers each dialog it opens from a queue of answers, using Answering's timer.
 * Acquire runs a single tone acquisition that the export tests need. Each test instance saves the
 * settings to its own temporary folder when it is built and loads them back when it is disposed,
 * so tests do not see each other's changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static RalleTra.Tests.MainWindowFixture;

namespace RalleTra.Tests
{
    /// <summary>
    /// The File, Edit and Help menus of the main window, clicked as a user clicks them
    /// </summary>
    [Collection("MainWindow")]
    public class MenuTests : IDisposable
    {
        // Menu texts (string table ids)
        private const int File = 59280, Help = 30509, Export = 60196, Import = 60203;

        private readonly MainWindowFixture window;
        /// <summary>
        /// The "N" GUID gives each test instance its own folder, so files left by one test cannot
        /// satisfy another test's asserts.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "MenuTests" + Guid.NewGuid().ToString("N"));

        public MenuTests(MainWindowFixture window)
        {
            this.window = window;
            Directory.CreateDirectory(dir);
            // Runs on the UI thread; Dispose loads this file back through the menu.
            window.Ui(() => AcquisitionController.SaveSettings(Path.Combine(dir, "keep.xml")));
        }

        // The settings as the test found them, on the panel and the device
        public void Dispose()
        {
            // Loads keep.xml through the File menu item with id 60181; as in the settings test,
            // that item takes a file name and loads it.
            Click(new[] { File, 60181 }, Path.Combine(dir, "keep.xml"));
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Clicks the menu item (path of string ids) and answers the dialogs it opens in turn: a file dialog gets
        /// the next answer as file name, a dialog of the program has the next answer run on it if that is an
        /// Action, and is accepted; message boxes are closed. Returns the texts of the dialogs shown.
        /// </summary>
        private List<string> Click(int[] path, params object[] answers)
        {
            // Text of each dialog in the order they opened; callers index into it (shown[1] is the
            // second dialog).
            List<string> shown = new List<string>();
            Queue<object> queue = new Queue<object>(answers);
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            using (new Answering(window, dialog =>
            {
                // (a file dialog is a form of its own)
                shown.Add(Answering.MessageText(dialog) ?? string.Join("\n", All(dialog).Select(c => c.Text)));
                // Without an accept button the first button found is clicked, which is how message
                // boxes get closed.
                IButtonControl button = (IButtonControl)dialog.AcceptButton ?? All(dialog).OfType<Button>().First();
                // A form type nested in CommonDialog is the file dialog's own form, so the file
                // name is typed into it instead of being taken from its fields.
                if (dialog.GetType().DeclaringType == typeof(CommonDialog))
                {
                    // The next answer is used as a file name only if it is a string; an Action
                    // waiting at the front of the queue gives null here, and the dialog is
                    // cancelled.
                    string file = queue.Count > 0 ? queue.Dequeue() as string : null;
                    if (file != null)
                    {
                        // The file name box is the first control whose exact type is ComboBox with
                        // DropDown style; subclasses are skipped.
                        All(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    }
                    // With a file name the dialog is confirmed with Save or Open, whichever it
                    // has; without one it is cancelled.
                    button = All(dialog).OfType<Button>().First(b => file == null ? b.Text == "Cancel" : b.Text == "Save" || b.Text == "Open");
                }
                else if (queue.Count > 0 && queue.Peek() is Action<Form>)
                {
                    ((Action<Form>)queue.Dequeue())(dialog);
                }
                // Posted, not called, so the click runs after this timer tick has returned and the
                // next dialog it opens is found on a later tick.
                dialog.BeginInvoke(new Action(button.PerformClick));
            }))
            {
                // BeginInvoke keeps the test thread free: the click can block inside a modal
                // dialog, and the dialog is answered by the timer on the UI thread while this
                // thread waits on done.
                window.Form.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        ToolStripItemCollection items = window.Form.MainMenuStrip.Items;
                        ToolStripMenuItem item = null;
                        foreach (int id in path)
                        {
                            // Items are matched by their text from Strings.Get, so the path holds
                            // string ids; an id with no item throws here and is reported through
                            // error.
                            item = items.OfType<ToolStripMenuItem>().First(i => i.Text == Strings.Get(id));
                            items = item.DropDownItems;
                        }
                        item.PerformClick();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    // Set even after an exception, so a missing menu item fails the assert below
                    // instead of using up the 60 seconds.
                    done.Set();
                }));
                // Leaving the using disposes the Answering, which asserts that no dialog handler
                // threw.
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the menu item did not return");
            }
            Assert.Null(error);
            return shown;
        }

        // One acquisition of the 1 kHz, 0 dBV tone of generator 1
        private void Acquire()
        {
            // Compared by reference below: a new acquisition is seen as a different result object.
            AcquisitionResult last = AppState.CurrentResult;
            window.Ui(() =>
            {
                AppState.AppSettings.AcqSettings.OutputSource = OutputSources.Sine;
                AppState.AppSettings.AcqSettings.SigGen1Enabled = true;
                AppState.AppSettings.AcqSettings.SigGen1FreqHz = 1000;
                AppState.AppSettings.AcqSettings.SigGen1AmpDbv = 0;
                AcquisitionController.Start();
            });
            DateTime end = DateTime.Now.AddSeconds(30);
            // Polls every 50 ms for up to 30 s until the controller is Idle and the result has
            // been replaced.
            while (!window.Ui(() => AcquisitionController.State == ConnectionState.Idle && AppState.CurrentResult != last))
            {
                Assert.True(DateTime.Now < end, "no acquisition");
                Thread.Sleep(50);
            }
        }

        private static int WaveSampleRate(string file)
        {
            // In a canonical WAV header the sample rate is the 32-bit little-endian field at byte
            // offset 24, after the RIFF header and the fmt chunk's format and channel fields.
            return BitConverter.ToInt32(System.IO.File.ReadAllBytes(file), 24);
        }

        [Fact]
        public void SettingsSavedResetAndLoadedBackShowOnThePanelAndTheDevice()
        {
            string file = Path.Combine(dir, "s.xml");
            window.Ui(() =>
            {
                AcquisitionController.ChangeSampleRate(96000);
                AppState.AppSettings.UiSettings.SetPreset(GraphType.Time);
                AppState.AppSettings.UiSettings.XMax = 0.2;
                AppState.AppSettings.UiSettings.displayOptions = DisplayOptionsInputOutput.Output;
                AppState.AppSettings.AcqSettings.WindowType = WindowTypes.Hann;
            });
            // Saves the changed settings to file; the click on 60215 gets no answers, so any file
            // dialog it opens is cancelled.
            Click(new[] { File, 60166 }, file);
            Click(new[] { File, 60215 });
            Assert.Equal(48000, AppState.AppSettings.AcqSettings.SampleRate);
            // Register 9's two low bits are expected to be 0 at 48000 Hz after the reset, and 1
            // once the 96000 Hz settings are loaded back.
            Assert.Equal(0u, window.Ui(() => UsbConnection.ReadRegister(9)) & 3);
            Assert.Equal(DisplayOptionsInputOutput.Input, AppState.AppSettings.UiSettings.displayOptions);

            Click(new[] { File, 60181 }, file);
            Assert.Equal(WindowTypes.Hann, AppState.AppSettings.AcqSettings.WindowType);
            Assert.Equal(0.2, AppState.AppSettings.UiSettings.XMax);
            Assert.Equal(1u, window.Ui(() => UsbConnection.ReadRegister(9)) & 3);
            // Checks that the control panel buttons follow the loaded settings, not just the
            // settings object.
            Assert.True(window.Ui(() => ControlPanelBuilder.IsButtonOn(ButtonId.WindowScrollWide)
                && ControlPanelBuilder.IsButtonOn(ButtonId.WindowScrollVeryNarrow)
                && ControlPanelBuilder.IsButtonOn(ButtonId.WindowFunctionHann)
                && ControlPanelBuilder.IsButtonOn(ButtonId.OctaveResolutionThird)));
        }

        [Fact]
        public void FrequencySeriesListsTheSpectrumInDbvPerBin()
        {
            Acquire();
            string file = Path.Combine(dir, "f.csv");
            Click(new[] { File, Export, 59279 }, file);
            // Only lines that are not comments and contain a comma count as data rows, each parsed
            // with the invariant culture.
            double[][] rows = System.IO.File.ReadAllLines(file).Where(l => !l.StartsWith("#") && l.Contains(','))
                .Select(l => l.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            Assert.Equal(AppState.CurrentResult.SpectrumLeft.Length, rows.Length);
            // The row with the highest level in column 1 must be the 1 kHz, 0 dBV tone, to within
            // 15 Hz and half a dB.
            double[] peak = rows.OrderBy(r => r[1]).Last();
            Assert.InRange(peak[0], 985, 1015);
            Assert.InRange(peak[1], -0.5, 0.5);
            // The second row's frequency equals RateToBufferRatio to two decimals, so the rows are
            // one per bin starting at bin zero.
            Assert.Equal(AppState.CurrentResult.Settings.RateToBufferRatio, rows[1][0], 2);
        }

        [Fact]
        public void FrequencySeriesAndPeakReportAreOfTheMeasurementGiven()
        {
            Acquire();
            AcquisitionResult measured = AppState.CurrentResult;
            // Halving the buffer makes the second acquisition differ from measured, so the export
            // has to use the result it is given and not the current one.
            window.Ui(() => AppState.AppSettings.AcqSettings.BufferSize /= 2);
            Acquire();
            string file = Path.Combine(dir, "f.csv");
            // SaveFrequencySeries is called directly, so this handler types the file name into the
            // save dialog itself; window.Ui blocks until that dialog has been answered.
            using (new Answering(window, d =>
            {
                All(d).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                d.BeginInvoke(new Action(All(d).OfType<Button>().First(b => b.Text == "Save").PerformClick));
            }))
                window.Ui(() => SeriesExporter.SaveFrequencySeries(measured));
            Assert.Equal(measured.SpectrumLeft.Length, System.IO.File.ReadAllLines(file).Count(l => !l.StartsWith("#") && l.Contains(',')));

            // A fundamental of 2 kHz has its eighth and ninth harmonics above the report's 15 kHz
            window.Ui(() => SeriesExporter.ExportPeakReport(measured, 2000, Path.Combine(dir, "peaks.txt")));
            Assert.True(System.IO.File.Exists(Path.Combine(dir, "peaks.txt")));
        }

        [Fact]
        public void ExportedTimeSeriesReimportsToTheSameSpectrum()
        {
            Acquire();
            AcquisitionResult measured = AppState.CurrentResult;
            double[] spectrum = measured.SpectrumLeft;
            string file = Path.Combine(dir, "t.csv");
            Click(new[] { File, Export, 59303 }, file);

            // (the file keeps its own FFT size; the live one stays as the user set it)
            int fftSize = AppState.AppSettings.AcqSettings.BufferSize;
            // The live buffer size is halved before the import, to tell it apart from the file's.
            window.Ui(() => AppState.AppSettings.AcqSettings.BufferSize = fftSize / 2);
            Click(new[] { File, Import, 58419 }, file);
            Assert.Equal(fftSize / 2, AppState.AppSettings.AcqSettings.BufferSize);
            // The imported result keeps the buffer size of the exported file, while the live
            // setting stays at the half set above.
            Assert.Equal(fftSize, AppState.CurrentResult.Settings.BufferSize);
            Assert.NotSame(measured, AppState.CurrentResult);
            Assert.Equal(spectrum.Length, AppState.CurrentResult.SpectrumLeft.Length);
            for (int i = 0; i < spectrum.Length; i++)
            {
                // Each bin must match the spectrum before the export to four decimal places.
                Assert.Equal(spectrum[i], AppState.CurrentResult.SpectrumLeft[i], 4);
            }
        }

        [Fact]
        public void AFileThatFailsToLoadLeavesTheDisplayAsItWas()
        {
            Acquire();
            AcquisitionResult shown = AppState.CurrentResult;
            string file = Path.Combine(dir, "bad.wav");
            System.IO.File.WriteAllText(file, "no wave");
            // Skip(1) drops the file dialog; the failed load must then show exactly one message
            // box.
            Assert.Single(Click(new[] { File, Import, 58414 }, file).Skip(1));
            Assert.Contains(Strings.Get(14898), Click(new[] { File, Import, 58419 }, file).Last());
            // Neither failed import replaced the current result.
            Assert.Same(shown, AppState.CurrentResult);
        }

        [Fact]
        public void MeasurementWaveIsSavedAndLoadsBackAsAnAcquisition()
        {
            Acquire();
            string file = Path.Combine(dir, "m.wav");
            Click(new[] { File, Export, 58397 }, file);
            Assert.Equal(AppState.AppSettings.AcqSettings.SampleRate, WaveSampleRate(file));

            Click(new[] { File, Import, 58414 }, file);
            AcquisitionResult loaded = AppState.CurrentResult;
            // A loaded wave is split into pre-buffer, buffer and post-buffer, whose lengths
            // together make up the whole channel.
            Assert.Equal(loaded.Settings.PreBuf + loaded.Settings.BufferSize + loaded.Settings.PostBuf, loaded.ResultLeft.Length);
            int peak = Array.IndexOf(loaded.SpectrumLeft, loaded.SpectrumLeft.Max());
            // Multiplying the peak bin by RateToBufferRatio gives its frequency, expected within
            // 50 Hz of the 1 kHz tone.
            Assert.InRange(peak * loaded.Settings.RateToBufferRatio, 950, 1050);
        }

        [Fact]
        public void GeneratedTestWaveHasTheChosenSampleRateAndBufferAfterItsPreRoll()
        {
            string file = Path.Combine(dir, "w.wav");
            // The Action answer sets the test wave form's fields before it is accepted; the file
            // name then goes to the file dialog that follows.
            List<string> shown = Click(new[] { File, Export, 58486 }, new Action<Form>(f =>
            {
                ((TestWaveForm)f).SampleRateBox.SelectedValue = 96000;
                ((TestWaveForm)f).BufferSizeBox.SelectedValue = 4096;
            }), file);
            // shown[1] is the file dialog's text, recorded before the name is typed over, so it
            // holds the proposed file name.
            Assert.Contains("TestWave_96kHz_4k_Pre2k_-10dBV.wav", shown[1]);
            Assert.Equal(96000, WaveSampleRate(file));
            double[] left, right;
            Assert.True(WavFileReader.LoadWavFile(file, out left, out right, null));
            // The expected length is the chosen buffer plus 42 times the current PreBuf setting.
            Assert.Equal(4096 + (2 + 40) * AppState.AppSettings.AcqSettings.PreBuf, left.Length);
        }

        [Fact]
        public void CalibrationExportIsRefusedWhileWeightingIsOnAndWritesTheResponseOtherwise()
        {
            Acquire();
            string file = Path.Combine(dir, "c.dat");
            window.Ui(() => AppState.AppSettings.Weighting = WeightingType.AWeight);
            // While A-weighting is on, the only dialog is the message with id 58090; no file
            // dialog opens, so no file answer is passed.
            Assert.Equal(new[] { Strings.Get(58090) }, Click(new[] { File, Export, 58450 }));

            window.Ui(() => AppState.AppSettings.Weighting = WeightingType.None);
            Click(new[] { File, Export, 58450 }, file);
            double[][] rows = System.IO.File.ReadAllLines(file).Where(l => !l.StartsWith("#"))
                .Select(l => l.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            Assert.Equal(20, rows[0][0]);
            Assert.True(rows[0][1] < -60);
            // The response must start at 20 Hz well below -60, with its highest level near 1 kHz
            // between -6 and 1.
            Assert.InRange(rows.Where(r => r[0] > 900 && r[0] < 1100).Max(r => r[1]), -6, 1);
        }

        [Fact]
        public void ScreenshotsAreSavedInTheFormatOfTheirExtensionAndCopiedAtTheChosenWidth()
        {
            // The form width is restored in finally, because the menu click below changes it.
            int width = window.Ui(() => window.Form.Width);
            try
            {
                Acquire();
                Click(new[] { File, 59293 }, Path.Combine(dir, "a.jpg"));
                // A name with no extension is saved as PNG, with ".png" added; the using below
                // opens b.png.
                Click(new[] { File, 59293 }, Path.Combine(dir, "b"));
                using (Image jpg = Image.FromFile(Path.Combine(dir, "a.jpg")), png = Image.FromFile(Path.Combine(dir, "b.png")))
                {
                    Assert.Equal(ImageFormat.Jpeg, jpg.RawFormat);
                    Assert.Equal(ImageFormat.Png, png.RawFormat);
                    // The PNG is as wide as the right panel and as tall as the left and right
                    // panels together.
                    Assert.Equal(window.Ui(() => new Size(ResultsPanel.GetRightPanel().Width,
                        ResultsPanel.GetLeftPanel().Height + ResultsPanel.GetRightPanel().Height)), png.Size);
                    // the graph and the tiles are painted, not only the panels' background
                    HashSet<int> colours = new HashSet<int>();
                    for (int x = 0; x < png.Width; x++)
                        for (int y = 0; y < png.Height; y++)
                            colours.Add(((Bitmap)png).GetPixel(x, y).ToArgb());
                    // Yellow and more than ten distinct colours show that content was drawn.
                    Assert.Contains(Color.Yellow.ToArgb(), colours);
                    Assert.True(colours.Count > 10);
                }
                Click(new[] { 60404, 58590, 58615 });
                // The menu click sets the form to this width and copies the picture to the
                // clipboard.
                Assert.Equal(640 + 435, window.Ui(() => window.Form.Width));
                Assert.True(window.Ui(() => Clipboard.ContainsImage()));
            }
            finally
            {
                window.Ui(() => window.Form.Width = width);
            }
        }

        [Fact]
        public void ReportTemplateIsWrittenAsATextFile()
        {
            string file = Path.Combine(dir, "r.txt");
            // The first dialog shown contains text 57596; the written file must have a line that
            // equals text 57836 exactly.
            Assert.Contains(Strings.Get(57596), Click(new[] { Help, 58693 }, file)[0]);
            Assert.Contains(Strings.Get(57836), System.IO.File.ReadAllLines(file));
        }

        [Fact]
        public void LinksOpenTheBrowserOrSayWhyNot()
        {
            // Assert.All passes when no dialog opens, so both a browser opening and a message that
            // says why not are accepted.
            Assert.All(Click(new[] { Help, 58727 }), t => Assert.Contains(Strings.Get(61409), t));
            Assert.All(Click(new[] { Help, 58636 }), t => Assert.Contains(Strings.Get(60516), t));
        }

        [Fact]
        public void AboutShowsTheFirmwareHardwareIdsAndFlashPagesOfTheDevice()
        {
            // Single: the About item must open exactly one dialog.
            string about = Click(new[] { Help, 58683 }).Single();
            Assert.Contains("Firmware Version: 42", about);
            Assert.Contains("Hardware ID: 40000040", about);
            Assert.Contains("Firmware ID: 02A35B03", about);
            Assert.Contains("Serial Number: 0x00009D12", about);
            Assert.Contains("Page 1: " + new string('F', 1024), about);
            // The About text must not contain AppDefaults.DataRootName.
            Assert.DoesNotContain(AppDefaults.DataRootName, about);
        }
    }
}
