/*
 * Runs the application's test plug-ins and its plot windows end to end through the shared main
 * window fixture, passing UI work through window.Ui and reading results back from it. The
 * constructor saves the acquisition settings into a temporary folder made for each test instance.
 * Dispose closes plot and settings windows, loads those settings back into the controller and
 * control panel, and deletes the folder, so a test may change settings freely. Dialogs a run opens
 * are answered inside an Answering scope by callbacks such as AnswerRun or Answer, which fill the
 * settings editor by label and queue a button click. RunFromMenu clicks a Tests menu item and
 * polls with Wait until a new visible plot window appears, and Curves reads that window's traces
 * from its private ZedGraph control by reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AutobuildUi;
using RalleTra.TestPlugins.DataProcessing;
using RalleTra.TestPlugins.PlotLib;
using Xunit;
using ZedGraph;
using static RalleTra.Tests.MainWindowFixture;

namespace RalleTra.Tests
{
    /// <summary>
    /// The Tests menu: each test plug-in run as a user runs it (settings editor, sweep on the looped-back
    /// analyzer, plot window), the menu's own items, the settings editor's rules and the plot window's jobs
    /// </summary>
    [Collection("MainWindow")]
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// The shared fixture; its Ui method runs a delegate and returns the result, which is how
        /// every form, menu and controller value below is read or changed.
        /// </summary>
        private readonly MainWindowFixture window;
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each test instance gets its own
        /// folder for keep.xml and any exported files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "PluginTests" + Guid.NewGuid().ToString("N"));

        public PluginTests(MainWindowFixture window)
        {
            this.window = window;
            Directory.CreateDirectory(dir);
            // The snapshot is taken before the test body changes anything, and Dispose restores
            // from it.
            window.Ui(() => AcquisitionController.SaveSettings(Path.Combine(dir, "keep.xml")));
        }

        // The plot windows closed, the settings as the test found them
        public void Dispose()
        {
            window.Ui(() =>
            {
                // ToList copies the matching forms first, because closing a form removes it from
                // Application.OpenForms, which is being enumerated.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f is DlgGraph || f is SettingsForm).ToList())
                {
                    form.Close();
                }
                // (as File > Load Settings does)
                AcquisitionController.LoadSettings(Path.Combine(dir, "keep.xml"));
                // After the load the restored max input is applied again and the control panel
                // refilled from AppState, so the UI shows the restored values, and then
                // FinishAcquisition is called.
                AcquisitionController.SetMaxInput(AppState.AppSettings.AcqSettings.MaxInput, true, true);
                ControlPanelBuilder.LoadSettingsToUi(AppState.AppSettings);
                AcquisitionController.FinishAcquisition();
            });
            // The recursive delete also removes the trace.csv and plot.png that the plot window
            // tests write here.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Answers the dialogs of a test run: the settings editor gets the values (pairs of the start of a
        /// label and a string or bool) and OK, message boxes OK, the plot picker a new window
        /// </summary>
        private static void AnswerRun(Form dialog, object[] fields)
        {
            // Only the settings editor uses the field list, so a null list (as ThreeTraces passes)
            // is fine whenever no editor opens.
            if (dialog is DlgObjectEdit)
            {
                Fill(dialog, fields);
            }
            // The picker gets New Window, so each run draws into a window that RunFromMenu can
            // find as the one missing from its list taken before the run. Any other dialog gets
            // its accept button, or the first button found if it has none, such as a message box's
            // OK.
            IButtonControl button = dialog is DlgWindowPicker ? All(dialog).OfType<Button>().First(b => b.Text == "New Window")
                : dialog.AcceptButton ?? All(dialog).OfType<Button>().First();
            // The click is queued with BeginInvoke, so it runs after this callback returns, on the
            // dialog's own message loop.
            dialog.BeginInvoke(new Action(button.PerformClick));
        }

        // The settings editor's input (column 1) or error text (column 3) of the field whose label starts so
        private static Control Field(Form editor, string label, int column = 1)
        {
            // The editor's fields sit in its first TableLayoutPanel. The row is that of the first
            // label starting with the given text, so a prefix like "Level 1 [" tells the level
            // field apart from "Level 1 Duration".
            TableLayoutPanel panel = All(editor).OfType<TableLayoutPanel>().First();
            return panel.GetControlFromPosition(column, panel.GetRow(panel.Controls.OfType<Label>().First(l => l.Text.StartsWith(label))));
        }

        // Types the values into the settings editor's fields, found by their labels
        private static void Fill(Form editor, object[] fields)
        {
            // The list alternates label prefix and value, so it must have an even length and is
            // read two at a time.
            for (int i = 0; i < fields.Length; i += 2)
            {
                Control input = Field(editor, (string)fields[i]);
                // A check box takes a bool. Every other input gets its string as typed, which
                // leaves parsing and range checks to the editor.
                if (input is CheckBox)
                {
                    ((CheckBox)input).Checked = (bool)fields[i + 1];
                }
                else
                {
                    input.Text = (string)fields[i + 1];
                }
            }
        }

        private DlgGraph[] PlotWindows()
        {
            // The result is an array copied inside window.Ui, so callers can compare the windows
            // before and after a run.
            return window.Ui(() => Application.OpenForms.OfType<DlgGraph>().ToArray());
        }

        private void Wait(Func<bool> done, string what)
        {
            // Polls every 100 ms for up to 90 seconds. Once the deadline has passed, the next
            // false check fails the test with the given text.
            DateTime end = DateTime.Now.AddSeconds(90);
            while (!window.Ui(done))
            {
                Assert.True(DateTime.Now < end, what);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Clicks the item of the Tests menu whose text starts or ends with the given text, answers the
        /// dialogs the run opens and returns the plot window it draws in (and the messages shown)
        /// </summary>
        private DlgGraph RunFromMenu(string item, List<string> messages, params object[] fields)
        {
            // Windows open before the click; the run's window is the one not in this list.
            DlgGraph[] before = PlotWindows();
            // Every dialog opened while this scope lives is answered with the same field list.
            using (Answering answering = new Answering(window, d => AnswerRun(d, fields)))
            {
                window.Ui(() =>
                {
                    ToolStripMenuItem tests = window.Form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Tests");
                    // The drop-down is opened before its item is clicked, as a user would do.
                    tests.ShowDropDown();
                    // An item matches either on its exact text or on text ending in "[item]", so a
                    // plug-in can be named by its bracketed name (e.g. "[AmpFrequencyResponse]")
                    // or by the item's full label.
                    tests.DropDownItems.Cast<ToolStripItem>().First(i => i.Text.EndsWith("[" + item + "]") || i.Text == item).PerformClick();
                });
                // Done when a "Run failed" message appeared, or when a new plot window is visible
                // and the runner's active window is gone or hidden. Since && binds tighter than
                // ||, the runner check applies only to the plot case.
                Wait(() => answering.Messages.Any(m => m.StartsWith("Run failed"))
                    || Application.OpenForms.OfType<DlgGraph>().Any(g => !before.Contains(g) && g.Visible)
                    && (TestRunner.ActiveWindow == null || !TestRunner.ActiveWindow.Visible), "no plot of " + item);
                // A failed run ends the wait early and fails here instead of timing out.
                Assert.DoesNotContain(answering.Messages, m => m.StartsWith("Run failed"));
                // A null list means the caller wants no messages.
                messages?.AddRange(answering.Messages);
            }
            // Single requires exactly one new window; a run that leaves none or two fails here.
            return PlotWindows().Single(g => !before.Contains(g));
        }

        private List<CurveItem> Curves(DlgGraph graph)
        {
            // The ZedGraph control is DlgGraph's private instance field "graph". The curve list is
            // copied inside window.Ui before the asserts read it.
            return window.Ui(() => ((ZedGraphControl)typeof(DlgGraph).GetField("graph", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(graph)).GraphPane.CurveList.ToList());
        }

        private static void AssertPoints(CurveItem curve, double[] x, double[] y, double yTolerance)
        {
            // Array equality also checks the count, so the curve must have exactly as many points
            // as x. Y is checked within ±yTolerance for the first y.Length points.
            Assert.Equal(x, curve.Points.Select(p => p.X).ToArray());
            for (int i = 0; i < y.Length; i++)
            {
                Assert.InRange(curve.Points[i].Y, y[i] - yTolerance, y[i] + yTolerance);
            }
        }

        [Fact]
        public void FrequencyResponseLoadsItsSettingsFileSweepsFlatAndRunsAgainFromTheMenu()
        {
            // The settings file loaded first has another input range than the analyzer has now
            string file = Path.Combine(AppDefaults.AppDataFolder, "PluginTests.xml");
            window.Ui(() =>
            {
                // The settings are saved at one max input and then changed, so the file and the
                // live state differ when the run loads PluginTests.xml.
                AcquisitionController.SetMaxInput(18, true, true);
                AcquisitionController.SaveSettings(file);
                AcquisitionController.SetMaxInput(42, true, true);
            });
            // Levels -10 to -4 in steps of 6 give two levels; Plot Right on gives a curve for each
            // channel, named from "fr".
            DlgGraph graph = RunFromMenu("AmpFrequencyResponse", null, "RalleTra Settings", "PluginTests.xml", "Start Level", "-10", "Stop Level", "-4",
                "Increment", "6", "Start Frequency", "1000", "Stop Frequency", "2000", "Log Step", true, "Points Per", "1",
                "Plot as Gain", false, "Plot Right", true, "Series Name", "fr");

            List<CurveItem> curves = Curves(graph);
            Assert.Equal(new[] { "fr Left Ch", "fr Right Ch" }, curves.Select(c => c.Label.Text));
            foreach (CurveItem curve in curves)
            {
                // Each level adds three points at 1000, 2000 and 2000 Hz. With Plot as Gain off,
                // the looped-back amplitude equals the set level within 0.2 dB: three points at
                // -10, then three at -4.
                AssertPoints(curve, new double[] { 1000, 2000, 2000, 1000, 2000, 2000 }, new double[] { -10, -10, -10, -4, -4, -4 }, 0.2);
            }
            // With gain off the Y axis is amplitude, not gain.
            Assert.Equal("Amplitude (dBV)", window.Ui(() => graph.Y1Title));
            // This file lives in the app data folder, not in the per-test folder, so it is deleted
            // here.
            File.Delete(file);

            // The menu's "run again" opens the last test's editor with the settings it saved
            string stop = null;
            // The editor that run-again opens is only read (title and stop frequency) and then
            // cancelled, so nothing runs a second time.
            using (new Answering(window, d =>
            {
                stop = d.Text + ": " + Field(d, "Stop Frequency").Text;
                d.BeginInvoke(new Action(((Button)d.CancelButton).PerformClick));
            }))
            {
                window.Ui(() =>
                {
                    ToolStripMenuItem tests = window.Form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Tests");
                    tests.ShowDropDown();
                    tests.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == AppDefaults.SecondaryLabel).PerformClick();
                });
            }
            // "N1" formats in the current culture, e.g. 2000 becomes "2,000.0" under en-US,
            // matching how the editor shows the value.
            Assert.Equal("AmpFrequencyResponse/RX Settings: " + 2000.0.ToString("N1"), stop);
            // The cancelled rerun opened no window, so only the first run's window is left.
            Assert.Single(PlotWindows());
        }

        [Fact]
        public void ChirpPlotsTheLoopedBackLevelAcrossTheBand()
        {
            // The chirp needs a long buffer to sweep the band
            window.Ui(() => AppState.AppSettings.AcqSettings.BufferSize = 32768);
            // Plot Right off and the right-channel option off leave a single left curve, named
            // from "ch".
            DlgGraph graph = RunFromMenu("AmpFrequencyResponseChirp", null, "RalleTra Settings", "", "Output Level", "-20",
                "Octaves Smoothing", "0", "Right Channel as", false, "Plot Right", false, "Plot as Gain", false, "Series Name", "ch");

            CurveItem left = Curves(graph).Single();
            Assert.Equal("ch Left", left.Label.Text);
            // Only 100 to 500 Hz is checked. With smoothing off, every point there must sit within
            // 0.5 dB of the -20 output level.
            double[] band = left.Points.Where(p => p.X > 100 && p.X < 500).Select(p => p.Y).ToArray();
            Assert.NotEmpty(band);
            Assert.All(band, y => Assert.InRange(y, -20.5, -19.5));
            // After the run the output source is back to Off.
            Assert.Equal(OutputSources.Off, AppState.AppSettings.AcqSettings.OutputSource);
        }

        [Fact]
        public void DynamicsPlaysTheBurstAtTheSetLevelsAndFrequency()
        {
            // A quiet output (the DAC range follows the level of the output) before the test
            window.Ui(() => AcquisitionController.SetOutputSource(OutputSources.Off));
            // Each transition and hold lasts 0.02 s, so level 1 holds from 0.02 to 0.04 s and
            // level 2 from 0.06 to 0.08 s. The windows checked below (0.025 to 0.04, 0.065 to
            // 0.08) lie inside those holds.
            DlgGraph graph = RunFromMenu("AmpDynamics", null, "RalleTra Settings", "", "Frequency", "1000",
                "Transition Time T1", "0.02", "Level 1 [", "-20", "Level 1 Duration", "0.02",
                "Transition Time T2", "0.02", "Level 2 [", "0", "Level 2 Duration", "0.02",
                "Transition Time T3", "0.02", "Level 3 [", "-20", "Level 3 Duration", "0.02", "Transition Time T4", "0.02", "Series Name", "dy");

            List<CurveItem> curves = Curves(graph);
            // Three curves are expected: the generated sine envelope, the measured left envelope
            // and the gain.
            Assert.Equal(new[] { "dy Sine[Vp]", "dy Left", "Gain[dB]" }, curves.Select(c => c.Label.Text));
            // Envelopes (dBV) in the holds of level 1 and 2: generated and measured alike
            foreach (CurveItem curve in curves.Take(2))
            {
                Assert.InRange(curve.Points.Where(p => p.X > 0.025 && p.X < 0.04).Max(p => p.Y), -20.5, -19.5);
                Assert.InRange(curve.Points.Where(p => p.X > 0.065 && p.X < 0.08).Max(p => p.Y), -0.5, 0.5);
            }
            // Asks the fixture's HTTP server for the peak frequency between 20 and 20000 Hz. The
            // response is split on double quotes, piece 7 holds the number, and it is parsed with
            // the invariant culture.
            string peak = MainWindowFixture.Http.GetStringAsync(MainWindowFixture.Server + "PeakHz/20/20000").Result;
            Assert.InRange(double.Parse(peak.Split('"')[7], CultureInfo.InvariantCulture), 990, 1010);
        }

        [Fact]
        public void ThdVersusFrequencyPlotsTheFloorAtEachFrequencyWhileTheIdleTonePlays()
        {
            // The tone is started before the run, and the test waits for Generating so the sweep
            // starts while it plays.
            window.Ui(() => AcquisitionController.ToggleIdleTone(true));
            Wait(() => AcquisitionController.State == ConnectionState.Generating, "no idle tone");
            DlgGraph graph = RunFromMenu("AmpThdVersusFrequency", null, "Measure THD+N", false, "RalleTra Settings", "",
                "Start Level", "-10", "Stop Level", "-10", "Start Frequency", "1000", "Stop Frequency", "2000", "Log Step", true,
                "Points Per", "1", "Plot Right", false, "Autoset Input", true);

            CurveItem thd = Curves(graph).Single();
            Assert.Equal("THD @ -10.0", thd.Label.Text);
            // Both frequencies must read -110 dB ± 25, i.e. between -135 and -85 dB.
            AssertPoints(thd, new double[] { 1000, 2000 }, new double[] { -110, -110 }, 25);
            Assert.Equal("THD (dB)", window.Ui(() => graph.Y1Title));
            // The tone is stopped and the state waited back to Idle, so later tests start without
            // it.
            window.Ui(() => AcquisitionController.ToggleIdleTone(false));
            Wait(() => AcquisitionController.State == ConnectionState.Idle, "the idle tone plays on");
        }

        [Fact]
        public void ThdVersusInputLevelPlotsAgainstTheMeasuredLevels()
        {
            DlgGraph graph = RunFromMenu("AmpThdVersusInOutLevel", null, "RalleTra Settings", "", "Measure THD+N", true,
                "Start Level", "-10", "Stop Level", "-6", "Increment", "2", "Test Frequency", "1000", "Autoset Input", true,
                "Distortion Measurement", "20000", "Plot Right", false, "Plot Input Level", true, "Series Name", "io");

            CurveItem left = Curves(graph).Single();
            // X is the measured input level rounded to 0.1, which matches the set levels -10, -8
            // and -6 with steps of 2.
            Assert.Equal(new double[] { -10, -8, -6 }, left.Points.Select(p => Math.Round(p.X, 1)));
            Assert.All(left.Points, p => Assert.InRange(p.Y, -130, -80));
            // The X axis title must be the string-table entry, compared as returned.
            Assert.Equal(Strings.Get(51170), window.Ui(() => graph.XTitle));
        }

        [Fact]
        public void ThdVersusPowerPlotsWattsIntoTheLoad()
        {
            // A "Run failed" message would fail RunFromMenu before any of these asserts run.
            DlgGraph graph = RunFromMenu("PwrThdVersusPower", null, "RalleTra Settings", "", "Measure THD+N", true,
                "Start Level", "0", "Stop Level", "6", "Increment", "6", "Test Frequency", "1000", "Load Impedance", "4",
                "Autoset Input", true, "Plot Right", false, "Enable Early", false, "Series Name", "pw");

            CurveItem left = Curves(graph).Single();
            // Watts are V²/R with V from dBV: 0 dBV is 1 V, 1/4 = 0.25 W; 6 dBV is about 1.995 V,
            // 3.98/4 ≈ 0.995, which rounds to 1.0.
            Assert.Equal(new[] { 0.25, 1.0 }, left.Points.Select(p => Math.Round(p.X, 2)));
            Assert.All(left.Points, p => Assert.InRange(p.Y, -130, -80));
        }

        [Fact]
        public void ThdVersusPowerStopsEarlyAndPlotsTheMeasuredPointsOnly()
        {
            // The plug-in is built directly instead of from the menu, so its settings can be
            // changed between Configure and Run.
            TestPlugins.PwrThdVersusPower.PwrThdVersusPower test = new TestPlugins.PwrThdVersusPower.PwrThdVersusPower();
            DlgGraph[] before = PlotWindows();
            using (new Answering(window, d => AnswerRun(d, new object[] { "RalleTra Settings", "", "Start Level", "-10",
                "Stop Level", "0", "Increment", "5", "Load Impedance", "8", "Autoset Input", false, "Enable Early", true })))
            {
                Assert.True(window.Ui(() => test.Configure()).Successful);
                // Past the editor's bounds: the first point already is over both limits
                TestPlugins.PwrThdVersusPower.Settings settings = (TestPlugins.PwrThdVersusPower.Settings)test.GetSettings();
                settings.AbortMinPower = 0.001;
                settings.AbortMaxThdDb = -200;
                // Run returns a task that must finish within 60 seconds.
                Assert.True(window.Ui(() => test.Run(null, CancellationToken.None)).Wait(TimeSpan.FromSeconds(60)));
                // Graph runs inside the Answering scope, so AnswerRun answers the plot picker with
                // New Window.
                window.Ui(() => test.Graph());
            }

            CurveItem left = Curves(PlotWindows().Single(g => !before.Contains(g))).Single();
            Assert.Single(left.Points);
            // -10 dBV is 0.3162 V; 0.1/8 = 0.0125 W, the only point before the run stops.
            Assert.InRange(left.Points[0].X, 0.0123, 0.0127);
        }

        [Fact]
        public void OutputImpedanceAsksForBothLoadsAndFindsNoSourceImpedance()
        {
            List<string> messages = new List<string>();
            DlgGraph graph = RunFromMenu("PwrOutputImpedance", messages, "RalleTra Settings", "", "Output Level", "-10",
                "Start Frequency", "1000", "Stop Frequency", "2000", "Log Step", true, "Points Per", "1",
                "Load Impedance First", "8", "Load Impedance Second", "4", "Plot Right", true, "Series Name", "z");

            // Two prompts are expected in order, formatted with the first load (8) and then the
            // second (4).
            Assert.Equal(new[] { string.Format(Strings.Get(49988), 8.0), string.Format(Strings.Get(49988), 4.0) }, messages);
            List<CurveItem> curves = Curves(graph);
            Assert.Equal(2, curves.Count);
            foreach (CurveItem curve in curves)
            {
                // With the output looped back, the impedance found at both frequencies is 0 within
                // 0.05.
                AssertPoints(curve, new double[] { 1000, 2000 }, new double[] { 0, 0 }, 0.05);
            }
        }

        [Fact]
        public void MeterDataOpensAnEmptyPlotWindow()
        {
            // No fields are passed, since this item is expected to open only a plot window.
            DlgGraph graph = RunFromMenu(AppDefaults.PrimaryLabel, null);

            Assert.Empty(Curves(graph));
        }

        [Fact]
        public void SettingsEditorRejectsAStopBelowTheStartAppliesOkAndLeavesCancelledEdits()
        {
            // Fresh settings hold their defaults, which the asserts below expect unchanged after
            // Cancel.
            TestPlugins.AmpFrequencyResponse.Settings settings = new TestPlugins.AmpFrequencyResponse.Settings();
            string error = null;
            bool stayedOpen = false;
            DialogResult cancelled = window.Ui(() =>
            {
                using (new Answering(window, d =>
                {
                    Fill(d, new object[] { "Stop Frequency", "10" });
                    ((Button)d.AcceptButton).PerformClick();
                    stayedOpen = d.Visible;
                    error = Field(d, "Stop Frequency", 3).Text;
                    Fill(d, new object[] { "Stop Frequency", "4000", "Start Level", "-30", "Plot Right", true });
                    // Cancel comes after valid edits, so the asserts show that cancelled edits
                    // never reach the settings object.
                    d.BeginInvoke(new Action(((Button)d.CancelButton).PerformClick));
                }))
                {
                    // ShowDialog blocks inside window.Ui while the Answering callback works the
                    // dialog.
                    return new DlgObjectEdit("Edit", settings, "").ShowDialog();
                }
            });
            Assert.True(stayedOpen);
            Assert.Equal("Value must be greater than 20", error);
            Assert.Equal(DialogResult.Cancel, cancelled);
            Assert.Equal(20000, settings.StopFreqHz);
            Assert.Equal(-10, settings.StartLevelDbv);
            Assert.False(settings.PlotRight);

            DialogResult accepted = window.Ui(() =>
            {
                // Through AnswerRun the editor is filled and its accept button clicked, so the
                // same edits are applied this time.
                using (new Answering(window, d => AnswerRun(d, new object[] { "Stop Frequency", "4000", "Start Level", "-30", "Plot Right", true })))
                {
                    return new DlgObjectEdit("Edit", settings, "").ShowDialog();
                }
            });
            Assert.Equal(DialogResult.OK, accepted);
            Assert.Equal(4000, settings.StopFreqHz);
            Assert.Equal(-30, settings.StartLevelDbv);
            Assert.True(settings.PlotRight);
        }

        [Fact]
        public void DynamicsEnvelopePeaksAtFullScaleWhicheverLevelIsHighest()
        {
            // Three equal segments at -20, -10 and 0 dB, followed by a tail at 0.
            CurveBuilder builder = new CurveBuilder(1000);
            builder.AddSegment(0, 0.01, -20);
            builder.AddSegment(0, 0.01, -10);
            builder.AddSegment(0, 0.01, 0);
            builder.SetTail(0);
            double[] curve = builder.RenderCurve(30);

            // Full scale is 1.0, so -20 dB gives 10^(-20/20) = 0.1 at index 5, and the 0 dB
            // segment gives the maximum of 1.0.
            Assert.Equal(0.1, curve[5], 6);
            Assert.Equal(1.0, curve.Max(), 6);
        }

        // A plot window of three traces, as a test draws it
        private DlgGraph ThreeTraces()
        {
            DlgGraph graph;
            using (new Answering(window, d => AnswerRun(d, null)))
            {
                // With null fields, AnswerRun answers the picker with New Window.
                graph = window.Ui(() => DlgGraph.PromptOpenExisting(PlotTypes.LinearVersusLog));
            }
            window.Ui(() =>
            {
                for (int t = 0; t < 3; t++)
                {
                    PointPairList points = new PointPairList();
                    for (int i = 0; i < 10; i++)
                    {
                        // Trace t at point i has x = 100(i+1) and y = -t - 0.5i, so t0 lies on top
                        // and t2 at the bottom. For example, t1 at i = 4 is at (500, -3).
                        points.Add(100 * (i + 1), -t - 0.5 * i);
                    }
                    graph.AddY1Trace("t" + t, points, Color.Red, 1, false);
                }
                graph.Redraw();
                graph.Show();
            });
            return graph;
        }

        // Clicks the plot window's menu item (path of texts), answering its dialogs
        private List<string> Menu(DlgGraph graph, string[] path, Action<Form> answer)
        {
            using (Answering answering = new Answering(window, answer))
            {
                window.Ui(() =>
                {
                    // The path walks down the menus by text and clicks the last item found, so it
                    // must not be empty.
                    ToolStripItemCollection items = graph.MainMenuStrip.Items;
                    ToolStripMenuItem item = null;
                    foreach (string text in path)
                    {
                        item = items.OfType<ToolStripMenuItem>().First(i => i.Text == text);
                        items = item.DropDownItems;
                    }
                    item.PerformClick();
                });
                // PerformClick runs inside the scope, so the returned messages are those shown by
                // dialogs during the click.
                return answering.Messages;
            }
        }

        // A file dialog gets the file, the name prompt the name, a question Yes, any other dialog OK
        private static Action<Form> Answer(string file, string name = null)
        {
            return d =>
            {
                IButtonControl button = d.AcceptButton ?? All(d).OfType<Button>().First();
                // A form whose type is nested in CommonDialog is the file dialog's own form.
                if (d.GetType().DeclaringType == typeof(CommonDialog))
                {
                    // (the file name box is the editable one)
                    All(d).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    button = All(d).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open");
                }
                else if (d is TraceNameDialog)
                {
                    All(d).OfType<TextBox>().First().Text = name;
                }
                // Yes wins over any other button in every kind of dialog, so a question is always
                // answered Yes.
                button = All(d).OfType<Button>().FirstOrDefault(b => b.Text == "Yes") ?? button;
                d.BeginInvoke(new Action(button.PerformClick));
            };
        }

        [Fact]
        public void PlotWindowExportsATraceAsCsvAndImportsItBack()
        {
            DlgGraph graph = ThreeTraces();
            // The plot window keeps its files in the data folder (not in a folder named like the settings file)
            Assert.True(Directory.Exists(AppPaths.DataFolder));
            // SettingsFile must not exist as a directory.
            Assert.False(Directory.Exists(AppPaths.SettingsFile));
            string file = Path.Combine(dir, "trace.csv");
            Menu(graph, new[] { "Graph", "Export CSV" }, Answer(file));
            // The first line is t0's first point, (100, 0), written with six decimals.
            Assert.Equal("100.000000,0.000000", File.ReadAllLines(file)[0]);

            List<string> asked = Menu(graph, new[] { "Graph", "Import CSV" }, Answer(file, "back"));
            // The only message is the axis question; Yes puts the import on the left axis, so
            // IsY2Axis is false.
            Assert.Equal(new[] { "Should this trace have a left axis?" }, asked);
            List<CurveItem> curves = Curves(graph);
            Assert.Equal("back", curves[3].Label.Text);
            Assert.False(curves[3].IsY2Axis);
            // The points are compared as "x,y" strings, so the imported trace must equal t0 point
            // for point.
            Assert.Equal(curves[0].Points.Select(p => p.X + "," + p.Y), curves[3].Points.Select(p => p.X + "," + p.Y));
        }

        [Fact]
        public void PlotWindowSavesItsImageAndCopiesItInThreeSizes()
        {
            DlgGraph graph = ThreeTraces();
            string file = Path.Combine(dir, "plot.png");
            Menu(graph, new[] { "File", "Save As", "640 by 384" }, Answer(file));
            Size full;
            using (Bitmap saved = new Bitmap(file))
            {
                full = saved.Size;
            }
            // The saved image is larger than the size named in the menu.
            Assert.True(full.Width > 640 && full.Height > 384);

            // (Mono hands no image back from the clipboard, so only that there is one is seen)
            string[] copied = window.Ui(() =>
            {
                // The Edit menu has a single item, whose sub-items are the copy sizes.
                ToolStripMenuItem copy = graph.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Edit").DropDownItems.OfType<ToolStripMenuItem>().Single();
                return copy.DropDownItems.OfType<ToolStripMenuItem>().Select(i =>
                {
                    // The clipboard is cleared and checked before each click, so each item's image
                    // is seen on its own.
                    Clipboard.Clear();
                    bool before = Clipboard.ContainsImage();
                    i.PerformClick();
                    return i.Text + ": " + before + " " + Clipboard.ContainsImage();
                }).ToArray();
            });
            Assert.Equal(new[] { "640 by 384: False True", "640 by 384: False True", "800 by 480: False True" }, copied);
        }

        [Fact]
        public void PlotWindowRenamesDeletesAndRecoloursItsTraces()
        {
            DlgGraph graph = ThreeTraces();
            Menu(graph, new[] { "Graph", "Give Name" }, Answer(null, "renamed"));
            // The name goes to t0; the other traces keep theirs.
            Assert.Equal(new[] { "renamed", "t1", "t2" }, Curves(graph).Select(c => c.Label.Text));

            Menu(graph, new[] { "Graph", "Revert to Default Colors" }, null);
            // The first three colours of the window's colour list go to the three traces in order.
            Assert.Equal(graph.GetColorList().Take(3), Curves(graph).Select(c => c.Color));

            // The renamed trace is the one deleted here.
            Menu(graph, new[] { "Graph", "Delete Last Selected Graph" }, null);
            Assert.Equal(new[] { "t1", "t2" }, Curves(graph).Select(c => c.Label.Text));
            Menu(graph, new[] { "Graph", "Delete All Graphs" }, null);
            Assert.Empty(Curves(graph));
            // With no traces left, the first Extra item is disabled.
            Assert.False(window.Ui(() => graph.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Extra").DropDownItems[0].Enabled));
        }

        [Fact]
        public void PlotWindowAveragesItsTracesAndDrawsConfidenceBandsAroundThem()
        {
            DlgGraph graph = ThreeTraces();
            Menu(graph, new[] { "Extra", "Average Trace" }, null);
            CurveItem average = Curves(graph)[3];
            Assert.Equal("Average", average.Label.Text);
            // At i = 4 the traces are -2, -3 and -4, whose mean is -3 = -1 - 0.5·4.
            Assert.Equal(-1 - 0.5 * 4, average.Points[4].Y, 6);

            Menu(graph, new[] { "Extra", "Auto Level Control" }, null);
            List<CurveItem> curves = Curves(graph);
            Assert.Equal(new[] { "Upper Limit", "Lower Limit" }, curves.Skip(4).Select(c => c.Label.Text));
            for (int i = 0; i < 10; i++)
            {
                // Between 0.5 and 3 dB (the default offsets) outside the envelope of the traces
                Assert.InRange(curves[4].Points[i].Y, curves[0].Points[i].Y + 0.5, curves[0].Points[i].Y + 3);
                Assert.InRange(curves[5].Points[i].Y, curves[2].Points[i].Y - 3, curves[2].Points[i].Y - 0.5);
            }

            // A span beside the data leaves the bands empty; the band window's Reset takes them off again
            window.Ui(() =>
            {
                Form bands = Application.OpenForms.OfType<SettingsForm>().Single();
                // The fifth text box of the band window is set to 5000 Hz, beyond the traces' 100
                // to 1000 Hz.
                All(bands).OfType<TextBox>().ElementAt(4).Text = "5000";
                All(bands).OfType<Button>().First(b => b.Text == "Apply").PerformClick();
            });
            Assert.Empty(Curves(graph)[5].Points);
            window.Ui(() => All(Application.OpenForms.OfType<SettingsForm>().Single()).OfType<Button>().First(b => b.Text == "Reset").PerformClick());
            // Reset removes both limit curves, leaving the three traces and the average.
            Assert.Equal(4, Curves(graph).Count);

            // A shorter trace is averaged over the points all traces have
            window.Ui(() => graph.AddY1Trace("short", new PointPairList { { 100, 0 }, { 200, 0 } }, Color.Red, 1, false));
            Menu(graph, new[] { "Extra", "Average Trace" }, Answer(null));
            // Curves are now t0, t1, t2, Average, short and the new average at index 5, which gets
            // only the 2 points shared by every trace.
            Assert.Equal(2, Curves(graph)[5].Points.Count);
            Menu(graph, new[] { "Extra", "Auto Level Control" }, Answer(null));
            // The two new limit curves bring the count to 8.
            Assert.Equal(8, Curves(graph).Count);
        }

        [Fact]
        public void PlotPickerPlotsIntoTheChosenWindowANewOneOrNone()
        {
            DlgGraph first = ThreeTraces();
            Func<string, DlgGraph> pick = choice =>
            {
                // Each pick answers the picker by clicking the button with the given text.
                using (new Answering(window, d => d.BeginInvoke(new Action(All(d).OfType<Button>().First(b => b.Text == choice).PerformClick))))
                {
                    return window.Ui(() => DlgGraph.PromptOpenExisting(PlotTypes.LinearVersusLog));
                }
            };

            // Plot Here returns the existing window, Cancel returns null and New Window returns a
            // different window.
            Assert.Same(first, pick("Plot Here"));
            Assert.Null(pick("Cancel"));
            DlgGraph second = pick("New Window");
            Assert.NotSame(first, second);
            // The new window is shown like the others.
            window.Ui(() => second.Show());
        }
    }
}
