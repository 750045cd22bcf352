/*
 * Drives the main window through reflection and simulated clicks to check acquisition: Run and
 * single captures, the spectrum trace, result tiles, modal dialogs, axis and roller controls, and
 * a few pure rules for ranges and weighting. Private fields of ControlPanelBuilder, GraphView,
 * ResultsPanel and the dialogs are read by name with the Hidden flags. Control access goes through
 * window.Ui. Every test shares AppState.AppSettings through the MainWindow fixture, so tests that
 * change a setting put it back at the end; Gen1 records the generator settings and Gen1Off
 * restores them. The xunit collection keeps these tests from running in parallel with other
 * classes in the same collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using QAControls;
using Xunit;
using ZedGraph;

namespace RalleTra.Tests
{
    /// <summary>
    /// Acquire from the main window: Run, the spectrum, the result tiles and the display controls
    /// </summary>
    [Collection("MainWindow")]
    public class AcquireTests
    {
        /// <summary>
        /// Covers private and static members as well as instance ones, so one constant serves
        /// static fields such as ControlPanelBuilder.buttons (read with a null target) and instance
        /// fields of a form.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        private readonly MainWindowFixture window;

        public AcquireTests(MainWindowFixture window)
        {
            this.window = window;
        }

        /// <summary>
        /// Reads a field by its exact name; target stays null for static fields. A wrong name makes
        /// GetField return null, and GetValue then throws.
        /// </summary>
        private static object Get(Type type, string name, object target = null)
        {
            return type.GetField(name, Hidden).GetValue(target);
        }

        /// <summary>
        /// Looks the button up in ControlPanelBuilder's static dictionary; an id that was never
        /// built throws KeyNotFoundException.
        /// </summary>
        private static QAButton Button(ButtonId id)
        {
            return ((Dictionary<ButtonId, QAButton>)Get(typeof(ControlPanelBuilder), "buttons"))[id];
        }

        private static QARoller Roller(RollerId id)
        {
            return ((Dictionary<RollerId, QARoller>)Get(typeof(ControlPanelBuilder), "rollers"))[id];
        }

        // A mouse press and release at (x, y) of the control, as a user's click gives it; by default its middle
        private void Click(Control c, int x = -1, int y = -1, MouseButtons button = MouseButtons.Left)
        {
            window.Ui(() =>
            {
                // A negative coordinate means the middle, e.g. a 100 by 40 control is clicked at
                // (50, 20). Down, up and click are raised in the order a real click gives them, so
                // handlers bound to any of the three run.
                MouseEventArgs e = new MouseEventArgs(button, 1, x < 0 ? c.Width / 2 : x, y < 0 ? c.Height / 2 : y, 0);
                typeof(Control).GetMethod("OnMouseDown", Hidden).Invoke(c, new object[] { e });
                typeof(Control).GetMethod("OnMouseUp", Hidden).Invoke(c, new object[] { e });
                typeof(Control).GetMethod("OnMouseClick", Hidden).Invoke(c, new object[] { e });
            });
        }

        private void Turn(RollerId id, bool up)
        {
            QARoller r = Roller(id);
            // The upper quarter turns the roller up and the lower quarter turns it down; with a
            // height of 80 the click lands at y 20 or y 60.
            Click(r, -1, up ? r.Height / 4 : r.Height * 3 / 4);
        }

        // A click on the small option triangle of a button, which opens its dialog
        private void ClickOption(QAButton b)
        {
            // Seven pixels in from the top right corner, e.g. (53, 7) on a button 60 wide.
            Click(b, b.Width - 7, 7);
        }

        // Runs the action that shows a modal dialog; handle gets the dialog once it shows and must close it
        private void WithDialog<T>(Action show, Action<T> handle) where T : Form
        {
            window.Ui(() =>
            {
                // show blocks inside the modal dialog's message loop, so handle cannot simply run
                // after it. A WinForms timer created on the same thread as show ticks inside that
                // loop every 50 ms and looks for the dialog among Application.OpenForms.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    T dialog = Application.OpenForms.OfType<T>().FirstOrDefault();
                    if (dialog != null)
                    {
                        // Stopped before handle runs so a later tick cannot call handle a second
                        // time while it is still working. If handle never closes the dialog, show
                        // does not return and the test hangs.
                        timer.Stop();
                        handle(dialog);
                    }
                };
                timer.Start();
                show();
                // Disposed once show has returned so it stops ticking after the dialog is gone.
                timer.Dispose();
            });
        }

        private static void SetText(Form dialog, string box, string text)
        {
            ((TextBox)Get(dialog.GetType(), box, dialog)).Text = text;
        }

        /// <summary>
        /// PerformClick raises the button's Click event, so the dialog's own handler runs,
        /// including any DialogResult it sets.
        /// </summary>
        private static void Press(Form dialog, string button)
        {
            ((System.Windows.Forms.Button)Get(dialog.GetType(), button, dialog)).PerformClick();
        }

        private GraphPane Pane
        {
            get { return ((ZedGraphControl)Get(typeof(GraphView), "m_PlotGraph", window.Form.GraphDisplay)).GraphPane; }
        }

        private string Status(StatusStripEnum field)
        {
            // The enum value is used as the item's index in the status strip.
            return window.Ui(() => window.Form.StatusBar.Items[(int)field].Text);
        }

        private int Count
        {
            // Takes the last space-separated word of the statistics text, so a text ending in "
            // 12" gives 12. Anything that is not a whole number reads as 0.
            get { return int.TryParse(Status(StatusStripEnum.AcqStats).Split(' ').Last(), out int n) ? n : 0; }
        }

        private void WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms and fails with "timed out" once 30 seconds have passed without the
            // condition holding.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!window.Ui(condition))
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        // One acquisition, as AcquisitionController.Start makes it
        private void Acquire()
        {
            window.Ui(() => AcquisitionController.Start());
            // Waits for Idle, so the capture has finished and been processed before the test reads
            // the graph or the tiles.
            WaitFor(() => AcquisitionController.State == ConnectionState.Idle);
        }

        // The highest point of a trace (of a spectrum: between 20 Hz and 20 kHz)
        private PointPair Peak()
        {
            bool spectrum = AppState.AppSettings.UiSettings.IsFreqDisplay();
            // On the spectrum view the search skips bins at or below 20 Hz and at or above 20 kHz,
            // so DC cannot win. Only the first curve is searched, and First throws if no point
            // lies in the band.
            return window.Ui(() => Pane.CurveList[0].Points.Where(p => !spectrum || p.X > 20 && p.X < 20000).OrderByDescending(p => p.Y).First());
        }

        private string GraphText
        {
            get { return window.Ui(() => string.Join("\n", Pane.GraphObjList.OfType<TextObj>().Select(t => t.Text))); }
        }

        private Dictionary<string, string> Tiles
        {
            get
            {
                // Maps each tile's header to its trimmed value text; two tiles with the same
                // header would make ToDictionary throw.
                return window.Ui(() => ((Control)Get(typeof(ResultsPanel), "flowLayoutPanel")).Controls
                    .OfType<UiListItem>().ToDictionary(t => t.Header, t => t.Data.Trim()));
            }
        }

        private static double Value(string tile)
        {
            // Parses the first word with invariant culture, so "-19.95 dBV" gives -19.95 whatever
            // the machine's decimal separator.
            return double.Parse(tile.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only one saved set exists, so every Gen1 must be followed by Gen1Off. A second Gen1
        /// before Gen1Off would overwrite the saved values with the test's own.
        /// </summary>
        private double gen1Freq, gen1Level;
        private OutputSources source;

        // Gen1 on at the given frequency and level, as a user sets it and presses Gen 1
        private void Gen1(double freq, double level)
        {
            gen1Freq = AppState.AppSettings.AcqSettings.SigGen1FreqHz;
            gen1Level = AppState.AppSettings.AcqSettings.SigGen1AmpDbv;
            // OutputSource is not changed here, but it is recorded so Gen1Off can put it back
            // together with the frequency and level.
            source = AppState.AppSettings.AcqSettings.OutputSource;
            AppState.AppSettings.AcqSettings.SigGen1FreqHz = freq;
            AppState.AppSettings.AcqSettings.SigGen1AmpDbv = level;
            // A click toggles the button, so it is pressed only when the generator is off.
            if (!Button(ButtonId.Generator1Enable).On)
                Click(Button(ButtonId.Generator1Enable));
        }

        private void Gen1Off()
        {
            // The click assumes the generator is on; the assert confirms that this press turned it
            // off.
            Click(Button(ButtonId.Generator1Enable));
            Assert.False(AppState.AppSettings.AcqSettings.SigGen1Enabled);
            AppState.AppSettings.AcqSettings.SigGen1FreqHz = gen1Freq;
            AppState.AppSettings.AcqSettings.SigGen1AmpDbv = gen1Level;
            AppState.AppSettings.AcqSettings.OutputSource = source;
        }

        [Fact]
        public void RunShowsTheToneOnTheGraphUntilStop()
        {
            Gen1(1000, 0);
            int start = Count;
            Click(Button(ButtonId.SetAcquisitionMode));
            // Three more counted captures show that the run keeps going on its own.
            WaitFor(() => Count >= start + 3);
            // each capture of the run shows "Acquiring..." until it is processed, then "Done"
            WaitFor(() => window.Form.StatusBar.Items[(int)StatusStripEnum.AcqEngineStatus].Text == "Acquiring...");
            PointPair peak = Peak();
            Assert.InRange(peak.X, 980, 1020);
            Assert.InRange(peak.Y, -0.5, 0.5);
            // Two curves are on the pane while the run is going.
            Assert.Equal(2, window.Ui(() => Pane.CurveList.Count));

            // The same button stops the run.
            Click(Button(ButtonId.SetAcquisitionMode));
            WaitFor(() => AcquisitionController.State == ConnectionState.Idle);
            int count = Count;
            Thread.Sleep(500);
            // With the run stopped, the count must not move during half a second.
            Assert.Equal(count, Count);
            Assert.Equal("Idle", Status(StatusStripEnum.AcqEngineStatus));
            Assert.False(Button(ButtonId.SetAcquisitionMode).On);
            Gen1Off();
        }

        [Fact]
        public void OneAcquisitionCountsOnceAndAClickOnTheCountResetsIt()
        {
            Acquire();
            // The first Acquire settles the count so that the second must add exactly one.
            int count = Count;
            Acquire();
            Assert.Equal(count + 1, Count);
            Assert.Equal("USB: Connected", Status(StatusStripEnum.USBState));
            Assert.Equal("Firmware: 42", Status(StatusStripEnum.FwVersion));
            Assert.Equal("Calibrated", Status(StatusStripEnum.Calibration));

            // The count is reset by clicking its own status item.
            window.Ui(() => window.Form.StatusBar.Items[(int)StatusStripEnum.AcqStats].PerformClick());
            Assert.Equal(0, Count);
        }

        [Fact]
        public void MeasurementTogglesAddLeftAndRightTilesWhoseValuesFollowTheSignal()
        {
            Gen1(1000, 0);
            // Header fragments for each toggle. "THD (dB)" is used rather than "THD" because "THD"
            // would also match the THD+N tiles.
            var toggles = new Dictionary<ButtonId, string>
            {
                { ButtonId.GainDb, "Gain" }, { ButtonId.RmsDbv, "RMS" }, { ButtonId.ThdDb, "THD (dB)" }, { ButtonId.ThdnDb, "THD+N" }, { ButtonId.SnrDb, "SNR" }
            };
            foreach (var toggle in toggles)
            {
                Click(Button(toggle.Key));
                // Each toggle adds two tiles whose headers contain its name, one for the left
                // channel and one for the right.
                Assert.Equal(2, Tiles.Keys.Count(k => k.Contains(toggle.Value)));
            }
            Acquire();
            // A 0 dBV tone must read within 0.2 dB of 0 on both channels.
            Assert.InRange(Value(Tiles["L RMS (dBV)"]), -0.2, 0.2);
            Assert.InRange(Value(Tiles["R RMS (dBV)"]), -0.2, 0.2);
            Assert.InRange(Value(Tiles["L THD (dB)"]), -200, -80);
            Assert.InRange(Value(Tiles["L Gain (dB)"]), -0.2, 0.2);
            // The THD band of the fundamental is highlighted on the graph
            Assert.Contains(window.Ui(() => Pane.GraphObjList.OfType<BoxObj>().ToList()), b => b.Location.CoordinateFrame == CoordType.XScaleYChartFraction);

            // Lowering the generator by 20 dB must move the RMS tile by the same amount.
            AppState.AppSettings.AcqSettings.SigGen1AmpDbv = -20;
            Acquire();
            Assert.InRange(Value(Tiles["L RMS (dBV)"]), -20.2, -19.8);

            // The x of a tile removes it; the toggles remove the rest
            UiListItem left = window.Ui(() => ((Control)Get(typeof(ResultsPanel), "flowLayoutPanel")).Controls.OfType<UiListItem>().First(t => t.Header == "L RMS (dBV)"));
            // The tile's private delete picture box removes only that tile; its right-channel
            // partner stays.
            Click((Control)Get(typeof(UiListItem), "pictureBoxDelete", left));
            Assert.False(Tiles.ContainsKey("L RMS (dBV)"));
            Assert.True(Tiles.ContainsKey("R RMS (dBV)"));
            // A second press of each toggle removes its remaining tiles, including the RMS toggle,
            // whose left tile is already gone.
            foreach (var toggle in toggles)
            {
                Click(Button(toggle.Key));
                Assert.DoesNotContain(Tiles.Keys, k => k.Contains(toggle.Value));
            }
            Gen1Off();
        }

        [Fact]
        public void GainTilesMeasureEachChannelAroundItsOwnPeak()
        {
            Click(Button(ButtonId.GainDb));
            AcqSettings acq = AppState.AppSettings.AcqSettings.CloneIt();
            // Builds a spectrum with one bin raised and a small nonzero floor everywhere else. The
            // index is the frequency divided by RateToBufferRatio and truncated; with a ratio of
            // 2, 1000 Hz would land in bin 500.
            Func<double, double, double[]> tone = (hz, v) =>
            {
                double[] s = Enumerable.Repeat(1e-6, acq.BufferSize / 2).ToArray();
                s[(int)(hz / acq.RateToBufferRatio)] = v;
                return s;
            };
            // Left: 1 kHz out as it went in; right: 3 kHz out at twice what went in
            AcquisitionResult bufs = new AcquisitionResult
            {
                Settings = acq, SpectrumLeft = tone(1000, 1), InputSpectrumLeft = tone(1000, 1), SpectrumRight = tone(3000, 2), InputSpectrumRight = tone(3000, 1)
            };
            window.Ui(() => ResultsPanel.UpdateMeasurementValues(bufs));
            // Left output equals input, so 20·log10(1/1) = 0 dB.
            Assert.Equal(0, Value(Tiles["L Gain (dB)"]), 1);
            // Right output is twice the input, so 20·log10(2) ≈ 6.02 dB, which is 6.0 at one
            // decimal place.
            Assert.Equal(6.0, Value(Tiles["R Gain (dB)"]), 1);
            Click(Button(ButtonId.GainDb));
        }

        [Fact]
        public void AClickOnTheEmptyTileAreaOpensTheMeasurementChoice()
        {
            Control area = window.Ui(() => ((Control)Get(typeof(ResultsPanel), "flowLayoutPanel")));
            WithDialog<DlgAddMeasurements>(() => typeof(Control).GetMethod("OnClick", Hidden).Invoke(area, new object[] { EventArgs.Empty }), dialog =>
            {
                // Adds LSnrDb to the dialog's current selection, then setting OK closes the modal
                // dialog.
                dialog.selectedMeasurements = new List<Measurements>(dialog.selectedMeasurements) { Measurements.LSnrDb };
                dialog.DialogResult = DialogResult.OK;
            });
            Assert.Contains("L SNR (dB)", Tiles.Keys);

            window.Ui(() => AcquisitionController.RemoveMeasurement(Measurements.LSnrDb));
            Assert.DoesNotContain("L SNR (dB)", Tiles.Keys);
        }

        [Fact]
        public void MeasurementChoiceButtonsTickTheirColumnsASearchKeepsTheTicksAndOkSavesThem()
        {
            Control area = window.Ui(() => ((Control)Get(typeof(ResultsPanel), "flowLayoutPanel")));
            Action open = () => typeof(Control).GetMethod("OnClick", Hidden).Invoke(area, new object[] { EventArgs.Empty });
            Func<Form, IEnumerable<CheckBox>> boxes = d => ((Control)Get(typeof(DlgAddMeasurements), "tableLayoutPanel1", d)).Controls.OfType<CheckBox>();
            // Results are stored in locals and asserted after the dialog closes. An assert that
            // threw inside handle would skip the line that closes the dialog, and the test would
            // hang.
            bool stayed = false, ticked = false, saved = false;
            WithDialog<DlgAddMeasurements>(open, dialog =>
            {
                // "All" (bottom row) ticks the right column and stays open, "Select Distortion All" ticks the left one
                Press(dialog, "btAll");
                // A DialogResult still None means the All button left the dialog open.
                stayed = dialog.DialogResult == DialogResult.None;
                Press(dialog, "btSelectDistortionAll");
                ticked = boxes(dialog).All(b => b.Checked);
                dialog.DialogResult = DialogResult.Cancel;
            });
            Assert.True(stayed);
            Assert.True(ticked);

            WithDialog<DlgAddMeasurements>(open, dialog =>
            {
                boxes(dialog).First(b => b.Text == "L SNR (dB)").Checked = true;
                // The dialog's private timer handler is invoked directly after each search text,
                // so the filter is applied without waiting for the timer. Searching "THD" and then
                // clearing the search must leave the L SNR tick in place.
                MethodInfo tick = typeof(DlgAddMeasurements).GetMethod("ShowChangesTimer_Tick", Hidden);
                foreach (string search in new[] { "THD", "" })
                {
                    SetText(dialog, "tbSearch", search);
                    tick.Invoke(dialog, new object[] { null, EventArgs.Empty });
                }
                Press(dialog, "btOK");
                saved = dialog.DialogResult == DialogResult.OK;
                // If OK did not close the dialog, Cancel closes it, so the assert fails instead of
                // the test hanging.
                if (!saved)
                    dialog.DialogResult = DialogResult.Cancel;
            });
            Assert.True(saved);
            Assert.Contains("L SNR (dB)", Tiles.Keys);
            window.Ui(() => AcquisitionController.RemoveMeasurement(Measurements.LSnrDb));
        }

        [Fact]
        public void ViewChannelAndInputOutputButtonsChooseTheTraces()
        {
            Gen1(1000, 0);
            Acquire();
            Click(Button(ButtonId.WindowScrollWide));
            Assert.Equal(AxisType.Linear, window.Ui(() => Pane.XAxis.Type));
            Assert.Equal("V", window.Ui(() => Pane.YAxis.Title.Text));
            // A 0 dBV tone is 1 V rms, so its peak is √2 ≈ 1.414 V. The wide view allows 1.39 to
            // 1.44.
            Assert.InRange(Peak().Y, 1.39, 1.44);
            Click(Button(ButtonId.WindowScrollVeryNarrow));
            // The very narrow view must hit √2 to six decimals.
            Assert.Equal(Math.Sqrt(2), Peak().Y, 6);
            Click(Button(ButtonId.WindowScrollNarrow));

            Click(Button(ButtonId.WindowScrollMedium));
            Assert.Equal(AxisType.Log, window.Ui(() => Pane.XAxis.Type));
            // The first press of this button leaves one yellow curve.
            Click(Button(ButtonId.WindowYAxisV_pm_1));
            Assert.Equal(1, window.Ui(() => Pane.CurveList.Count));
            Assert.Equal(System.Drawing.Color.Yellow, window.Ui(() => Pane.CurveList[0].Color));
            // After WindowYAxisDbr, a second press of WindowYAxisV_pm_1 leaves one red curve and
            // shows the attenuator note. The final WindowYAxisDbr press brings back two curves.
            Click(Button(ButtonId.WindowYAxisDbr));
            Click(Button(ButtonId.WindowYAxisV_pm_1));
            Assert.Equal(System.Drawing.Color.Red, window.Ui(() => Pane.CurveList[0].Color));
            Assert.Contains("Input attenuator on", GraphText);
            Click(Button(ButtonId.WindowYAxisDbr));
            Assert.Equal(2, window.Ui(() => Pane.CurveList.Count));
            Gen1Off();
        }

        [Fact]
        public void ALeftClickOnThePeakAddsAMarkerAndTheGraphMenuClearsThem()
        {
            Gen1(1000, 0);
            Acquire();
            Click(Button(ButtonId.WindowYAxisV_pm_1));
            ZedGraphControl chart = (ZedGraphControl)Get(typeof(GraphView), "m_PlotGraph", window.Form.GraphDisplay);
            MethodInfo transform = typeof(Scale).GetMethod("Transform", Hidden);
            // Scale.Transform maps a data value to a pixel position and returns a boxed float. It
            // is unboxed as float before the cast to int, because a direct int cast of the boxed
            // value would throw.
            int x = (int)(float)window.Ui(() => transform.Invoke(Pane.XAxis.Scale, new object[] { 1000.0 }));
            int y = (int)(float)window.Ui(() => transform.Invoke(Pane.YAxis.Scale, new object[] { -3.0 }));
            Click(chart, x, y);
            Assert.Equal(1, MarkerTable.MarkerCount);
            Acquire();
            // After the next capture the marker's label includes "996.1".
            Assert.Contains("996.1", GraphText);

            Click(chart, x, y, MouseButtons.Right);
            // A right click opens the chart's private context menu; its first item clears the
            // markers.
            ToolStripItem item = window.Ui(() => ((ContextMenuStrip)Get(typeof(ZedGraphControl), "_menu", chart)).Items[0]);
            Assert.Equal("Clear Markers", item.Text);
            window.Ui(() => item.PerformClick());
            Assert.Equal(0, MarkerTable.MarkerCount);
            Click(Button(ButtonId.WindowYAxisV_pm_1));
            Gen1Off();
        }

        [Fact]
        public void AMaskFileMarksTheFrequencyResponsePassOrFail()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // The wide mask spans -200 to 200 at both ends, so any trace passes. The narrow mask
            // spans -300 to -290, so a normal trace fails. Both files start with the header line
            // the reader expects.
            File.WriteAllText(Path.Combine(dir, "wide.txt"), "# RalleTra Mask File\n20,-200,200\n20000,-200,200\n");
            File.WriteAllText(Path.Combine(dir, "narrow.txt"), "# RalleTra Mask File\n20,-300,-290\n20000,-300,-290\n");
            int bufferSize = AppState.AppSettings.AcqSettings.BufferSize;
            OutputSources outputSource = AppState.AppSettings.AcqSettings.OutputSource;
            // A larger buffer is used for the chirp capture; the old size is restored at the end.
            AppState.AppSettings.AcqSettings.BufferSize = 32768;
            AppState.AppSettings.FrDisplayMaskPassFail = true;
            Click(Button(ButtonId.GeneratorExpoChirpEnable));

            AppState.AppSettings.FrMaskFile = Path.Combine(dir, "wide.txt");
            Acquire();
            Assert.Contains("PASS", GraphText);
            Assert.Equal(4, window.Ui(() => Pane.CurveList.Count));
            AppState.AppSettings.FrMaskFile = Path.Combine(dir, "narrow.txt");
            // Processing is called again without a new acquisition, so only the mask file has
            // changed between PASS and FAIL.
            window.Ui(() => AcquisitionController.ProcessCapture(null));
            Assert.Contains("FAIL", GraphText);
            // A file of another kind is refused; the mask chosen again is read again
            File.WriteAllText(Path.Combine(dir, "other.txt"), "# Other\n20,-200,200\n20000,-200,200\n");
            AppState.AppSettings.FrMaskFile = Path.Combine(dir, "other.txt");
            // The file with the wrong header is refused. Answering closes the message box with OK
            // so the call returns.
            using (new Answering(window, d => d.DialogResult = DialogResult.OK))
                window.Ui(() => AcquisitionController.ProcessCapture(null));
            AppState.AppSettings.FrMaskFile = Path.Combine(dir, "narrow.txt");
            window.Ui(() => AcquisitionController.ProcessCapture(null));
            Assert.Contains("FAIL", GraphText);

            Click(Button(ButtonId.GeneratorExpoChirpEnable));
            AppState.AppSettings.FrMaskFile = "";
            AppState.AppSettings.FrDisplayMaskPassFail = false;
            AppState.AppSettings.AcqSettings.BufferSize = bufferSize;
            AppState.AppSettings.AcqSettings.OutputSource = outputSource;
        }

        [Fact]
        public void AxisButtonsTheirOptionsAndTheYRollersSetTheScale()
        {
            Gen1(1000, 0);
            Acquire();
            WithDialog<FrequencyLevelDialog>(() => ClickOption(Button(ButtonId.Axis_dB)), dialog =>
            {
                // An offset of -6 dBr moves a 0 dBV tone to about +6 on the dBr axis.
                SetText(dialog, "tbOffset", "-6");
                Press(dialog, "btnOk");
            });
            Assert.Equal("dBr", window.Ui(() => Pane.YAxis.Title.Text));
            Assert.InRange(Peak().Y, 5.5, 6.5);

            WithDialog<GainSettingsForm>(() => ClickOption(Button(ButtonId.AxisAuto)), dialog =>
            {
                // With 20 entered as input gain, the same 0 dBV tone reads about -20 dBV after the
                // next capture.
                SetText(dialog, "tbInputGain", "20");
                Press(dialog, "btnOk");
            });
            Click(Button(ButtonId.AxisAuto));
            Acquire();
            Assert.Equal("dBV", window.Ui(() => Pane.YAxis.Title.Text));
            Assert.InRange(Peak().Y, -20.5, -19.5);

            WithDialog<DlgLinAxisSettings>(() => ClickOption(Button(ButtonId.AxisLinear)), dialog =>
            {
                // The editor's fields sit in the private mainPanel of its DlgObjectEdit base
                // class. Column 1 holds the values: row 0 is the start and row 1 is the stop of
                // the linear axis.
                TableLayoutPanel fields = (TableLayoutPanel)Get(typeof(AutobuildUi.DlgObjectEdit), "mainPanel", dialog);
                fields.GetControlFromPosition(1, 0).Text = "100";
                fields.GetControlFromPosition(1, 1).Text = "5000";
                dialog.AcceptChanges();
            });
            Click(Button(ButtonId.AxisLinear));
            Assert.Equal(AxisType.Linear, window.Ui(() => Pane.XAxis.Type));
            Assert.Equal(new[] { 100.0, 5000 }, window.Ui(() => new[] { Pane.XAxis.Scale.Min, Pane.XAxis.Scale.Max }));
            Click(Button(ButtonId.AxisLog));
            Assert.Equal(AxisType.Log, window.Ui(() => Pane.XAxis.Type));

            // With the scale at -170 to 10, as the end of this test sets it, each turn moves an
            // end by 5, giving -175 to 15.
            Turn(RollerId.Upper, true);
            Turn(RollerId.Lower, false);
            Assert.Equal(new[] { -175.0, 15 }, window.Ui(() => new[] { Pane.YAxis.Scale.Min, Pane.YAxis.Scale.Max }));
            Click(Button(ButtonId.LiveMode));
            // Live mode shows a -1 to 1 scale, and MakeActive brings back -160 to 20 with its
            // button left off.
            Assert.Equal(new[] { -1.0, 1 }, window.Ui(() => new[] { Pane.YAxis.Scale.Min, Pane.YAxis.Scale.Max }));
            Click(Button(ButtonId.MakeActive));
            Assert.Equal(new[] { -160.0, 20 }, window.Ui(() => new[] { Pane.YAxis.Scale.Min, Pane.YAxis.Scale.Max }));
            Assert.False(Button(ButtonId.MakeActive).On);

            AppState.AppSettings.OffsetDbr = 0;
            AppState.AppSettings.AcqSettings.InputGainDB = 0;
            AppState.AppSettings.LinStartFreq = 0;
            AppState.AppSettings.LinStopFreq = 20000;
            AppState.AppSettings.UiSettings.YMax = 10;
            AppState.AppSettings.UiSettings.YMin = -170;
            Gen1Off();
        }

        [Fact]
        public void FftSizeAndAveragingRollersChangeARunningAcquisition()
        {
            Gen1(1000, 0);
            int points = AppState.AppSettings.AcqSettings.BufferSize / 2;
            Click(Button(ButtonId.SetAcquisitionMode));
            // Turning this roller up doubles the buffer, so the trace must reach twice the old
            // number of points.
            Turn(RollerId.InputLevel, true);
            // The condition reads the pane directly because WaitFor already evaluates it through
            // window.Ui.
            WaitFor(() => Pane.CurveList.Count > 0 && Pane.CurveList[0].Points.Count == 2 * points);
            Assert.Contains("kpoints", Tiles["FFT Size"]);

            // Two turns up take averaging from 1 to 3, and the history must then hold three
            // samples.
            Turn(RollerId.Averaging, true);
            Turn(RollerId.Averaging, true);
            Assert.Equal(3, AppState.AppSettings.Averaging);
            WaitFor(() => SampleHistory.SampleCount == 3);
            Assert.Contains("Averaging: 3", GraphText);
            Assert.Equal("3/3", Tiles["Averages"]);
            // The restart the FFT roller asks for ends the run and starts it again
            Task restart = window.Ui(() => AcquisitionController.StopAsync());
            Assert.True(restart.Wait(TimeSpan.FromSeconds(10)), "the run did not stop");
            // After StopAsync completes the state is Acquiring again, because the restart starts a
            // new run.
            Assert.Equal(ConnectionState.Acquiring, AcquisitionController.State);
            Click(Button(ButtonId.SetAcquisitionMode));
            WaitFor(() => AcquisitionController.State == ConnectionState.Idle);
            // This press empties the sample history, which the assert on the next line checks.
            Click(Button(ButtonId.WindowingMode));
            Assert.Equal(0, SampleHistory.SampleCount);

            Turn(RollerId.Averaging, false);
            Turn(RollerId.Averaging, false);
            Turn(RollerId.InputLevel, false);
            // Turning the roller down again restores the original buffer size, since points was
            // half of it.
            Assert.Equal(2 * points, AppState.AppSettings.AcqSettings.BufferSize);
            window.Ui(() => AcquisitionController.RemoveMeasurement(Measurements.SysFft));
            window.Ui(() => AcquisitionController.RemoveMeasurement(Measurements.Averages));
            Gen1Off();
        }

        [Fact]
        public void WeightingAndWindowButtonsShapeTheSpectrum()
        {
            Gen1(100, 0);
            Click(Button(ButtonId.AdcModeA));
            Acquire();
            // A-weighting is about -19.1 dB at 100 Hz, so the 0 dBV tone must read between -20 and
            // -17.
            Assert.InRange(Peak().Y, -20, -17);
            Assert.Contains("A-weighted", GraphText);

            string eq = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            // A flat +6 dB table is loaded as the user EQ. It is loaded inside the dialog handler,
            // and OK then closes the load dialog.
            File.WriteAllText(eq, "# user EQ\n20,6\n20000,6\n");
            WithDialog<FileLoadForm>(() => ClickOption(Button(ButtonId.AdcModeUserEq)), dialog =>
            {
                ResponseTable.LoadPoints(eq);
                dialog.DialogResult = DialogResult.OK;
            });
            Assert.True(Button(ButtonId.AdcModeUserEq).On);
            Acquire();
            // The table's dB values are taken away from the spectrum, so +6 dB leaves the 0 dBV
            // tone at about -6.
            Assert.InRange(Peak().Y, -6.3, -5.7);
            Click(Button(ButtonId.AdcModeLinear));
            Acquire();
            Assert.InRange(Peak().Y, -0.3, 0.3);

            // Changing the window reprocesses the current capture, so one bin's value must change
            // without a new acquisition.
            double before = window.Ui(() => Pane.CurveList[0].Points[20].Y);
            Click(Button(ButtonId.WindowFunctionHann));
            Assert.Equal(WindowTypes.Hann, AppState.AppSettings.AcqSettings.WindowType);
            Assert.NotEqual(before, window.Ui(() => Pane.CurveList[0].Points[20].Y));
            // Before the first capture there is nothing to process again
            AcquisitionResult host = AppState.CurrentResult;
            // With no current result, the FlatTop press must still set the window type without
            // reprocessing; the saved result is put back afterwards.
            AppState.CurrentResult = null;
            Click(Button(ButtonId.WindowFunctionFlatTop));
            AppState.CurrentResult = host;
            Assert.Equal(WindowTypes.FlatTop, AppState.AppSettings.AcqSettings.WindowType);
            Gen1Off();
        }

        [Fact]
        public void InputRangeAndSampleRateButtonsSetTheAnalyzer()
        {
            Gen1(1000, 0);
            Dictionary<int, QAButton> ranges = (Dictionary<int, QAButton>)Get(typeof(ControlPanelBuilder), "inputRangeButtons");
            int maxInput = AppState.AppSettings.AcqSettings.MaxInput;
            // Range buttons are keyed by their level, so 18 selects the 18 range.
            Click(ranges[18]);
            Acquire();
            Assert.Equal(18, AppState.AppSettings.AcqSettings.MaxInput);
            Assert.DoesNotContain("Input attenuator on", GraphText);
            Assert.InRange(Peak().Y, -0.3, 0.3);

            Click(Button(ButtonId.OctaveResolutionThird));
            Acquire();
            Assert.Equal(96000, AppState.AppSettings.AcqSettings.SampleRate);
            // At 96 kHz the trace runs to the Nyquist frequency of 48 kHz, so the last point lies
            // between 47 and 48 kHz.
            Assert.InRange(window.Ui(() => Pane.CurveList[0].Points.Last().X), 47000, 48000);
            Assert.InRange(Peak().X, 980, 1020);

            Click(Button(ButtonId.OctaveResolutionWhole));
            Assert.Equal(48000, AppState.AppSettings.AcqSettings.SampleRate);
            Click(ranges[maxInput]);
            Gen1Off();
        }

        [Fact]
        public void RangeRulesPickTheOutputRangeAboveTheLevelAndFlagTheInputAttenuator()
        {
            int maxInput = AppState.AppSettings.AcqSettings.MaxInput;
            // The query is lazy, so SelectOutputRange runs when Assert.Equal enumerates it.
            var picks = new[] { -40.0, -20, -10, 0, 10 }.Select(level =>
            {
                AppState.Engine.SelectOutputRange(level, out int range);
                return range;
            });
            // -20 skips -12 and takes -2, and -10 skips -2 and takes 8, so a range only 8 dB above
            // the level is not picked. At 10 no range qualifies by that rule, and the top range 18
            // is returned.
            Assert.Equal(new[] { -12, -2, 8, 18, 18 }, picks);

            // A 24 maximum input turns on the attenuator note in the report, and 18 removes it.
            window.Ui(() => AcquisitionController.SetMaxInput(24, true, true));
            Assert.Contains("Input attenuator on", ReportLog.BuildReport());
            window.Ui(() => AcquisitionController.SetMaxInput(18, true, true));
            Assert.DoesNotContain("Input attenuator on", ReportLog.BuildReport());
            window.Ui(() => AcquisitionController.SetMaxInput(maxInput, true, true));
        }

        [Fact]
        public void RollerRulesKeepTheScaleAndTheAveragingInBounds()
        {
            AppState.AppSettings.UiSettings.YMin = -20;
            AppState.AppSettings.UiSettings.YMax = -10;
            // From -20 the first turn reaches -15. The second would reach YMax at -10 and is
            // refused.
            Turn(RollerId.Lower, true);
            Turn(RollerId.Lower, true);
            Assert.Equal(-15, AppState.AppSettings.UiSettings.YMin);
            // Lowering YMax from -10 is refused as well, because it would come closer than 5 to
            // YMin at -15.
            Turn(RollerId.Upper, false);
            Assert.Equal(-10, AppState.AppSettings.UiSettings.YMax);

            Click(Button(ButtonId.WindowScrollWide));
            AppState.AppSettings.UiSettings.YMax = 80;
            // On the volts view the upper roller takes YMax from 80 to 100.
            Turn(RollerId.Upper, true);
            Assert.Equal(100, AppState.AppSettings.UiSettings.YMax);
            Click(Button(ButtonId.WindowScrollMedium));

            // Averaging does not go below 1 or above 100.
            Turn(RollerId.Averaging, false);
            Assert.Equal(1, AppState.AppSettings.Averaging);
            AppState.AppSettings.Averaging = 100;
            Turn(RollerId.Averaging, true);
            Assert.Equal(100, AppState.AppSettings.Averaging);
            Turn(RollerId.Averaging, false);
            AppState.AppSettings.Averaging = 1;
            SampleHistory.SampleCapacity = 1;
            AppState.AppSettings.UiSettings.YMin = -170;
            AppState.AppSettings.UiSettings.YMax = 10;
            window.Ui(() => AcquisitionController.RemoveMeasurement(Measurements.Averages));
        }

        [Fact]
        public void WeightingRulesFollowTheACurveAndTheUserResponse()
        {
            double[] flat = Enumerable.Repeat(1.0, 1001).ToArray();
            // The second argument is the bin spacing in hertz, so index 100 is 1 kHz, where
            // A-weighting is 0 dB. Index 10 is 100 Hz (-19.1 dB) and index 1000 is 10 kHz (-2.5
            // dB).
            double[] a = AWeightingCurve.ApplyWeighting(flat, 10);
            Assert.Equal(0, SignalExtensions.ToDecibels(a[100]), 1);
            Assert.Equal(-19.1, SignalExtensions.ToDecibels(a[10]), 1);
            Assert.Equal(-2.5, SignalExtensions.ToDecibels(a[1000]), 1);

            string eq = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            // Comment and blank lines in the table are skipped. The points give 0 dB at 100 Hz,
            // +20 at 1 kHz and -20 at 10 kHz.
            File.WriteAllText(eq, "# comment\n\n100,0\n1000,20\n10000,-20\n");
            ResponseTable.LoadPoints(eq);
            double[] user = ResponseTable.ApplyResponse(flat, 10);
            // The response is divided out: 0 dB leaves 1, +20 dB leaves 0.1 and -20 dB leaves 10.
            Assert.Equal(1, user[10], 6);
            Assert.Equal(0.1, user[100], 6);
            Assert.Equal(10, user[1000], 6);
        }
    }
}
