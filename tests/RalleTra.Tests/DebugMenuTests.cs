/*
 * Drives the hidden Data and Debug menus of the main window by sending the key chord and clicking
 * items found by their localized text. It then checks the windows, dialogs, device registers,
 * flash page and files those items produce. Each step on the window runs through the fixture's Ui
 * call, and Dialogs answers modal forms as they open while collecting their string fields so that
 * message texts can be asserted. Tests that change flash page 0 or the calibration files read them
 * first and write them back in finally blocks. Dispose closes leftover data views and test-button
 * forms, hides both menus and puts back the settings held at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace RalleTra.Tests
{
    /// <summary>
    /// The hidden Data and Debug menus (Ctrl+Shift+D): crash dump, dumps, test buttons, engine reset, firmware
    /// upload, flash page erase, calibration and page checks, run from the main window with the analyzer stand-in
    /// </summary>
    [Collection("MainWindow")]
    public class DebugMenuTests : IDisposable
    {
        /// <summary>
        /// Reaches non-public members by reflection: the protected OnKeyDown and mouse handlers of
        /// controls, the private thread-exception handler of Program, and the private string fields
        /// of dialogs.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        private readonly MainWindowFixture window;
        /// <summary>
        /// The settings object current when the test class is constructed; Dispose makes this same
        /// object current again.
        /// </summary>
        private readonly Settings saved = AppState.AppSettings;

        public DebugMenuTests(MainWindowFixture window)
        {
            this.window = window;
        }

        public void Dispose()
        {
            // Runs on the UI thread because it closes forms and changes menu visibility.
            window.Ui(() =>
            {
                // ToList takes a copy first, since closing a form changes Application.OpenForms
                // while it is being enumerated.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f is DataViewForm || f is DlgTestButtons).ToList())
                {
                    form.Close();
                }
                MainMenuBuilder.dataMenu.Visible = false;
                MainMenuBuilder.debugMenu.Visible = false;
                AppState.AppSettings = saved;
                // Reapplies the saved maximum input to the hardware path, then LoadSettingsToUi
                // makes the controls match, and FinishAcquisition ends anything a test left
                // running.
                AcquisitionController.SetMaxInput(saved.AcqSettings.MaxInput, true, true);
                ControlPanelBuilder.LoadSettingsToUi(AppState.AppSettings);
                AcquisitionController.FinishAcquisition();
            });
        }

        [Fact]
        public void TestErrorAfterTheKeyChordIsWrittenToACoredumpByTheCrashHandler()
        {
            // The item's click must throw; ThrowsAny accepts any exception type, and afterwards
            // both menus must be visible because Press sent the chord first.
            Exception error = Assert.ThrowsAny<Exception>(() => Press(MainMenuBuilder.dataMenu, 58666));
            Assert.True(window.Ui(() => MainMenuBuilder.dataMenu.Visible && MainMenuBuilder.debugMenu.Visible));
            // The exception may arrive wrapped in TargetInvocationException; unwrapping gives the
            // handler the error the menu item raised.
            error = error is TargetInvocationException ? error.InnerException : error;
            // Lists the dumps already present so the new one can be found by set difference
            // afterwards.
            string[] before = Directory.GetFiles(AppDefaults.LogFolder, "Coredump.*");

            // the handler Program.Main installs for the UI thread; Yes keeps the program running
            MethodInfo handler = typeof(Program).GetMethod("Application_ThreadException", Hidden);
            // The handler is called with a null sender; every form it opens is answered Yes, and
            // done is always true, so the wait ends as soon as no modal form is visible.
            List<string> asked = Dialogs(() => handler.Invoke(null, new object[] { null, new ThreadExceptionEventArgs(error) }), f => f.DialogResult = DialogResult.Yes, s => true);

            Assert.Contains("NonFatalApplicationErrorSave", asked);
            // Single requires exactly one new dump from this one handled error.
            string dump = Directory.GetFiles(AppDefaults.LogFolder, "Coredump.*").Except(before).Single();
            Assert.Contains(Strings.Get(60399), File.ReadAllText(dump));
        }

        [Fact]
        public void DumpFileAndDeviceDumpShowTheirBytesAndDecodedLog()
        {
            // a log with one note (index 1, "LEFT") and one ADC channel event on it, 100 ticks in
            byte[] log = new byte[] { 30, 0, 1, 0, 0, 0, 0, 0, 0xEF, 0xBE, 0xAD, 0xDE, 4, 0, 0, 0, 1, 0, 8, 0,
                1, 0, (byte)'L', (byte)'E', (byte)'F', (byte)'T', 0, 0, 0, 0, 100, 0x80, 0x01, 0x10 };
            // The dump-file item reads its log from this file; the finally deletes it even if
            // Press throws.
            File.WriteAllBytes(Strings.Get(60022), log);
            try
            {
                Press(MainMenuBuilder.dataMenu, 58842);
            }
            finally
            {
                File.Delete(Strings.Get(60022));
            }
            // The device dump item opens the second view, read from the device rather than a file.
            Press(MainMenuBuilder.dataMenu, 58878);

            DataViewForm[] views = window.Ui(() => Application.OpenForms.OfType<DataViewForm>().ToArray());
            // views[0] is the file dump and views[1] the device dump, relying on OpenForms keeping
            // the order the forms opened in.
            Assert.Equal(2, views.Length);
            // The hex view starts each row with an eight-digit offset, so the first row begins at
            // 00000000 with the file's first twelve bytes.
            Assert.StartsWith("00000000  1E 00 01 00 00 00 00 00 EF BE AD DE", Shown(views[0], "textBoxBytes"));
            Assert.Contains("ADC-> Channel 1 -> LEFT", Shown(views[0], "richTextBoxLog"));
            Assert.Contains("EF BE AD DE", Shown(views[1], "textBoxBytes"));
            // The device's bytes contain the same four bytes EF BE AD DE as the file, yet its
            // decoded log reports no records.
            Assert.Contains("Total Records in Log: 0", Shown(views[1], "richTextBoxLog"));
        }

        [Fact]
        public void LogDecodeEndsAtAnEventCutOffByTheEndOfTheLog()
        {
            // no notes; one ADC channel event, then an event word alone, or erased flash words
            byte[] head = { 20, 0, 1, 0, 0, 0, 0, 0, 0xEF, 0xBE, 0xAD, 0xDE, 0, 0, 0, 0, 0, 0, 0, 0, 100, 0x80, 0x01, 0x10 };
            // Each tail leaves the last event incomplete: two bytes alone, or eight bytes of 0xFF.
            foreach (byte[] tail in new[] { new byte[] { 100, 0x80 }, Enumerable.Repeat((byte)0xFF, 8).ToArray() })
            {
                byte[] log = head.Concat(tail).ToArray();
                // Offset 12 is rewritten to cover the tail: 24 + 2 − 20 = 6 for the short tail and
                // 24 + 8 − 20 = 12 for the 0xFF tail, where the test above held 4.
                log[12] = (byte)(log.Length - 20);
                string decoded = window.Ui(() =>
                {
                    // DecodeLog writes into a RichTextBox, so a new one is made on the UI thread
                    // and its text read back; the notes array has a single empty entry.
                    RichTextBox box = new RichTextBox();
                    LogDecoder.DecodeLog(box, "log", new[] { "" }, log);
                    return box.Text;
                });
                Assert.Contains("ADC-> Channel 1", decoded);
                // For both tails the decoder reports two records and returns instead of throwing,
                // so the cut-off remainder ends the decode.
                Assert.Contains("Total Records in Log: 2", decoded);
            }
        }

        [Fact]
        public void TestButtonsListWhatTheirButtonsRaise()
        {
            // Opens the DlgTestButtons form from the Data menu.
            Press(MainMenuBuilder.dataMenu, 58769);
            string listed = window.Ui(() =>
            {
                DlgTestButtons form = Application.OpenForms.OfType<DlgTestButtons>().Single();
                Control toggle = form.Controls.Find("Toggle", false).Single();
                // Clicks the horizontal centre at a quarter of the height, the same point the
                // generator tests use for a button press.
                MouseEventArgs at = new MouseEventArgs(MouseButtons.Left, 1, toggle.Width / 2, toggle.Height / 4, 0);
                // The protected mouse handlers are invoked directly, so no real input or focus is
                // needed.
                typeof(Control).GetMethod("OnMouseDown", Hidden).Invoke(toggle, new object[] { at });
                typeof(Control).GetMethod("OnMouseUp", Hidden).Invoke(toggle, new object[] { at });
                return string.Join("|", ((ListBox)form.Controls.Find("listBoxEvents", false).Single()).Items.Cast<string>());
            });
            // Exactly one list entry is expected, so the single click must raise one event.
            Assert.Equal("Toggle pressed, On = True", listed);
        }

        [Fact]
        public void ResetEngineEchoesThroughTheDevice()
        {
            // Zeroing register 0 first means the value read afterwards can only come from the
            // reset.
            UsbConnection.WriteRegister(0, 0);
            Press(MainMenuBuilder.dataMenu, 58756);
            // After the reset the register holds the asserted value and the engine is open again.
            Assert.Equal(0x12345678u, UsbConnection.ReadRegister(0));
            Assert.True(AppState.Engine.IsOpen);
        }

        [Fact]
        public void EmbeddedFirmwareUploadReportsItsFailureWithNoBootloaderAttached()
        {
            string log = Path.Combine(AppDefaults.LogFolder, "Log.txt");
            // Log.txt accumulates across runs, so only occurrences beyond this count prove a new
            // upload attempt.
            int before = LogLines(log).Count(l => l == Strings.Get(4720));
            Press(MainMenuBuilder.dataMenu, 57932);
            // The upload runs in the background; this polls the log for up to 30 seconds until a
            // new occurrence appears.
            Assert.True(SpinWait.SpinUntil(() => LogLines(log).Count(l => l == Strings.Get(4720)) > before, TimeSpan.FromSeconds(30)));
            // The last upload-result line must be the result format filled in with false.
            Assert.Equal(string.Format(Strings.Get(5294), false), LogLines(log).Last(l => l.StartsWith("Firmware upload result")));
        }

        [Fact]
        public void FirmwareCheckShowsNoSuccessWhenTheUploadFails()
        {
            Task check = null;
            // check is assigned inside open, so done can wait for that task to complete; every
            // prompt is answered Yes.
            List<string> shown = Dialogs(() => check = AcquisitionController.CheckFirmwareAsync(41), f => f.DialogResult = DialogResult.Yes, s => check.IsCompleted);
            Assert.Contains(Strings.Get(5382), shown);
            // The failure message must appear and the success message must not.
            Assert.DoesNotContain(Strings.Get(4712), shown);
        }

        [Fact]
        public void ACalibrationThatFailsItsChecksKeepsTheCalibrationAndItsFiles()
        {
            // Page 0 is read first so that it can be compared afterwards and restored.
            byte[] factory = AppState.Engine.ReadFlashPage(0u);
            // Keeps each file's text, or null for a file that did not exist, so the finally can
            // delete the files that were absent.
            string[] kept = CalibrationFiles.Select(f => File.Exists(f) ? File.ReadAllText(f) : null).ToArray();
            // Overwriting each file with "{}" makes any write by the failed calibration show up in
            // the later comparison.
            Array.ForEach(CalibrationFiles, f => File.WriteAllText(f, "{}"));
            try
            {
                // 1.2 V entered where the unit plays 1.03 V
                List<string> shown = Calibrate("1.2");

                Assert.Contains(shown, s => s.StartsWith("Calibration failed"));
                Assert.Equal(factory, AppState.Engine.ReadFlashPage(0u));
                Assert.All(CalibrationFiles, f => Assert.Equal("{}", File.ReadAllText(f)));
            }
            finally
            {
                // Restores page 0 and reloads calibration from it, then writes back or deletes
                // each file as it was.
                AppState.Engine.WriteFlashPage(0u, factory);
                CalibrationRunner.TryLoadCalibration();
                for (int i = 0; i < CalibrationFiles.Length; i++)
                {
                    if (kept[i] == null) File.Delete(CalibrationFiles[i]); else File.WriteAllText(CalibrationFiles[i], kept[i]);
                }
            }
        }

        [Fact]
        public void ErasedPageZeroIsRewrittenByCalibrateWithWhatTheLoopbackMeasures()
        {
            byte[] factory = AppState.Engine.ReadFlashPage(0u);
            // Only the files absent before the test are removed afterwards; they are the ones
            // calibration creates.
            string[] written = CalibrationFiles.Where(f => !File.Exists(f)).ToArray();
            try
            {
                // The erase item asks for confirmation, and Yes lets it erase page 0.
                Dialogs(() => Press(MainMenuBuilder.debugMenu, 57860), f => f.DialogResult = DialogResult.Yes, s => true);
                // Erased flash reads back as 0xFF in every byte.
                Assert.All(AppState.Engine.ReadFlashPage(0u), b => Assert.Equal(0xFF, b));
                // With the page erased there is no calibration to load.
                Assert.False(CalibrationRunner.TryLoadCalibration());

                // this unit plays its 0 dBV tone 0.25 dB hot: 1.0292 V measured at the test point
                List<string> shown = Calibrate("1.0292");

                Assert.DoesNotContain(shown, s => s.StartsWith("Calibration failed"));
                Assert.True(CalibrationRunner.TryLoadCalibration());
                // The second-phase deltas centre on −0.25, the 0.25 dB the comment above gives for
                // this unit, within ±0.02.
                Assert.All(CalibrationRunner.FirstPhaseXDeltas.Values.Concat(CalibrationRunner.FirstPhaseYDeltas.Values), d => Assert.InRange(d, 8.65, 8.75));
                Assert.All(CalibrationRunner.SecondPhaseXDeltas.Values.Concat(CalibrationRunner.SecondPhaseYDeltas.Values), d => Assert.InRange(d, -0.27, -0.23));
            }
            finally
            {
                AppState.Engine.WriteFlashPage(0u, factory);
                CalibrationRunner.TryLoadCalibration();
                Array.ForEach(written, File.Delete);
            }
        }

        [Fact]
        public void EscapeOnTheCalibrationEntrysSecondStageCancels()
        {
            window.Ui(() =>
            {
                using (DlgCalibrationEntry entry = new DlgCalibrationEntry())
                {
                    // Shown modelessly so that PerformClick and ProcessDialogKey act on it without
                    // a modal loop; the first OK moves the entry to its second stage.
                    entry.Show();
                    ((Button)entry.Controls.Find("buttonOK", false).Single()).PerformClick();
                    Escape(entry);
                    Assert.Equal(DialogResult.Cancel, entry.DialogResult);
                }
            });
        }

        [Fact]
        public void FileAddDialogBrowsesForAFileAndCancelsOnEscape()
        {
            // Created and shown modelessly on the UI thread; the finally disposes it there.
            FileLoadForm add = window.Ui(() => { FileLoadForm f = new FileLoadForm(); f.Show(); return f; });
            try
            {
                // Browse opens a file dialog, which is answered Cancel; then Escape on the form
                // itself must cancel it.
                Dialogs(() => ((Button)add.Controls.Find("buttonBrowse", false).Single()).PerformClick(), f => f.DialogResult = DialogResult.Cancel, s => true);
                window.Ui(() => Escape(add));
                Assert.Equal(DialogResult.Cancel, add.DialogResult);
            }
            finally
            {
                window.Ui(() => add.Dispose());
            }
        }

        [Fact]
        public void PageChecksEndInTheirMessageAndAppendTheirLog()
        {
            // The page checks append to this log in the export folder, so only lines beyond the
            // existing count belong to this run.
            string log = Path.Combine(AppDefaults.ExportFolder, Strings.Get(14786));
            int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
            // Every message is answered OK, and the wait ends once a message contains either of
            // the two outcome texts.
            List<string> shown = Dialogs(() => Press(MainMenuBuilder.debugMenu, 57874), f => f.DialogResult = DialogResult.OK,
                s => s.Contains(Strings.Get(59466)) || s.Contains(Strings.Get(59513)));

            string[] lines = File.ReadAllLines(log).Skip(before).ToArray();
            // The run appends 17 lines: two header lines, then seven level lines for the input
            // ranges, then the rest.
            Assert.Equal(17, lines.Length);
            Assert.EndsWith(Strings.Get(14843), lines[0]);
            Assert.EndsWith(Strings.Get(14780), lines[1]);
            // levels on every input range read right through the calibrated loopback
            Assert.All(lines.Skip(2).Take(7), l => Assert.EndsWith(": PASS", l));
            // Which outcome message shows depends on whether any appended line ends in FAIL.
            Assert.Contains(lines.Any(l => l.EndsWith(": FAIL")) ? Strings.Get(59513) : Strings.Get(59466), shown);
        }

        /// <summary>
        /// Clicks the menu item with the given text as the user does, after the key chord that shows the menu
        /// </summary>
        private void Press(ToolStripMenuItem menu, int text)
        {
            // Sends the chord to the form's OnKeyDown so the hidden menus appear, then clicks the
            // item; Single throws if no item, or more than one, has that text.
            window.Ui(() =>
            {
                typeof(Control).GetMethod("OnKeyDown", Hidden).Invoke(window.Form, new object[] { new KeyEventArgs(Keys.Control | Keys.Shift | Keys.D) });
                menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == Strings.Get(text)).PerformClick();
            });
        }

        /// <summary>
        /// The files CalibrationRunner saves its results to
        /// </summary>
        private static readonly string[] CalibrationFiles = { "CAL_FREQS_VPEAK", "VERIFY_FREQS_VPEAK_LEFT", "VERIFY_THD_FREQS_DBV_LEFT", "VERIFY_FREQS_VPEAK_RIGTH" };

        /// <summary>
        /// Debug > Calibrate with the volts entered for both channels: the messages shown until it ends
        /// </summary>
        private List<string> Calibrate(string volts)
        {
            // Calibration opens DlgCalibrationEntry and message boxes; the wait ends once a
            // message contains the closing text.
            return Dialogs(() => Press(MainMenuBuilder.debugMenu, 57905), f =>
            {
                if (f is DlgCalibrationEntry entry)
                {
                    // Both channels get the same volts; buttonOK moves the entry to its second
                    // stage and button1 confirms it.
                    entry.LeftTb.Text = entry.RightTb.Text = volts;
                    ((Button)entry.Controls.Find("buttonOK", false).Single()).PerformClick();
                    ((Button)entry.Controls.Find("button1", false).Single()).PerformClick();
                }
                else
                {
                    // Every other form, such as a message box, is answered OK.
                    f.DialogResult = DialogResult.OK;
                }
            }, s => s.Contains(Strings.Get(59477)));
        }

        /// <summary>
        /// Runs open on the UI thread and answers each modal form it opens once it shows; returns the texts the
        /// message boxes showed, once done holds for them
        /// </summary>
        private List<string> Dialogs(Action open, Action<Form> answer, Func<List<string>, bool> done)
        {
            // Filled by the answering callback as forms open, and returned once the wait ends.
            List<string> shown = new List<string>();
            bool finished;
            using (new Answering(window, form =>
            {
                // Collects every non-null string field of the form, not only its message, so
                // callers test with Contains.
                shown.AddRange(form.GetType().GetFields(Hidden).Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(form)).Where(t => t != null));
                answer(form);
            }))
            {
                // open runs on the UI thread and may block there in a modal loop while Answering
                // answers the forms.
                window.Ui(open);
                // Both done and the check for visible modal forms run on the UI thread, polled for
                // up to 180 seconds; leaving the using block stops the answering.
                finished = SpinWait.SpinUntil(() => window.Ui(() => done(shown) && !Application.OpenForms.Cast<Form>().Any(f => f.Modal && f.Visible)), TimeSpan.FromSeconds(180));
            }
            Assert.True(finished, "the dialogs did not end");
            return shown;
        }

        private static void Escape(Form form)
        {
            // Invokes the form's own dialog-key processing with Escape, as a key press would reach
            // it.
            typeof(Form).GetMethod("ProcessDialogKey", Hidden).Invoke(form, new object[] { Keys.Escape });
        }

        private string Shown(Form form, string name)
        {
            // Searches child controls recursively; Single fails unless exactly one control has the
            // name.
            return window.Ui(() => form.Controls.Find(name, true).Single().Text);
        }

        private static string[] LogLines(string path)
        {
            // FileShare.ReadWrite lets the log be read while the program still holds it open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // A file ending in a newline yields a final empty element, which none of the
                // callers' comparisons match.
                return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            }
        }
    }
}
