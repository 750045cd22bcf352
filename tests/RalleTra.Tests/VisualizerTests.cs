/*
 * Drives the WowAndFlutter visualizer against the shared main window and checks the numbers it
 * writes into its results grid. Small helpers locate the open visualizer form and read grid cells
 * on the UI thread, then parse them as numbers. One test opens the visualizer from the Visualizers
 * menu and runs acquisitions through the REST server with the signal generator set to a sine. It
 * restores the shared acquisition settings afterwards. The other test feeds a synthetic
 * frequency-modulated stereo tone straight into ShowData. Both tests close the form in finally so
 * later tests in the collection start without it.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using RalleTra.Visualizers;
using Xunit;

namespace RalleTra.Tests
{
    [Collection("MainWindow")]
    public class VisualizerTests
    {
        private readonly MainWindowFixture window;

        public VisualizerTests(MainWindowFixture window)
        {
            this.window = window;
        }

        private static WowAndFlutterForm OpenForm()
        {
            // Returns null when no such form is open, which is why the cleanup code calls Close
            // through ?.
            return Application.OpenForms.OfType<WowAndFlutterForm>().FirstOrDefault();
        }

        // The results table: row of the label in column 0, value in the given column
        private string Cell(string label, int col)
        {
            return window.Ui(() =>
            {
                DataGridView grid = OpenForm().Controls.OfType<DataGridView>().Single();
                // First throws if no row carries the label; cells are cast to string, so the grid
                // must hold text values.
                return (string)grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == label).Cells[col].Value;
            });
        }

        private static double Number(string text)
        {
            // Trailing percent or degree signs are stripped before parsing, so "0.19%" becomes
            // 0.19 and "45.0°" becomes 45.0 under a culture that uses a period as the decimal
            // separator.
            return double.Parse(text.TrimEnd('%', '°'), System.Globalization.CultureInfo.CurrentCulture);
        }

        [Fact]
        public void VisualizersMenuStartsWowAndFlutterAndEachAcquisitionRefreshesIt()
        {
            // These are the application's shared settings, so the original values are saved here
            // and put back in finally.
            AcqSettings acq = AppState.AppSettings.AcqSettings;
            bool enabled = acq.SigGen1Enabled;
            double freq = acq.SigGen1FreqHz, amp = acq.SigGen1AmpDbv;
            OutputSources source = acq.OutputSource;
            try
            {
                window.Ui(() =>
                {
                    ToolStripMenuItem menu = window.Form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Visualizers");
                    menu.ShowDropDown();
                    ToolStripItem item = menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Wow And Flutter (ALPHA) [WowAndFlutter]");
                    item.PerformClick();
                    menu.HideDropDown();
                });
                Assert.IsType<WowAndFlutter>(Assert.Single(AppState.Visualizers));
                Assert.True(window.Ui(() => OpenForm().Visible));

                acq.SigGen1Enabled = true;
                acq.SigGen1AmpDbv = 0;
                acq.OutputSource = OutputSources.Sine;
                // Two different frequencies show that each POST refreshes the table; a stale value
                // from the 3000 Hz run would fail the 1500 Hz check.
                foreach (double f in new[] { 3000.0, 1500.0 })
                {
                    acq.SigGen1FreqHz = f;
                    // An acquisition is triggered with an empty POST body, and .Result waits for
                    // the response before the grid is read.
                    Assert.True(MainWindowFixture.Http.PostAsync(MainWindowFixture.Server + "Acquisition", new StringContent("")).Result.IsSuccessStatusCode);
                    Assert.InRange(Number(Cell("Frequency", 1)), f - 0.1, f + 0.1);
                    Assert.InRange(Number(Cell("Frequency", 2)), f - 0.1, f + 0.1);
                    // A clean sine should show almost no frequency deviation, so relative
                    // distortion must stay at or below 0.02.
                    Assert.InRange(Number(Cell("Relative Distortion", 1)), 0, 0.02);
                }

                // Closing the window frees the place for the next visualizer
                window.Ui(() => OpenForm().Close());
                // Closing the form removes the visualizer from AppState.Visualizers.
                Assert.Empty(AppState.Visualizers);
            }
            finally
            {
                // The form may already have been closed above or never opened, so ?. skips Close
                // in those cases.
                window.Ui(() => OpenForm()?.Close());
                acq.SigGen1Enabled = enabled;
                acq.SigGen1FreqHz = freq;
                acq.SigGen1AmpDbv = amp;
                acq.OutputSource = source;
            }
        }

        [Fact]
        public void ShowDataReadsBackTheFrequencyModulationOfATone()
        {
            // 3150 Hz tone, 6 Hz peak deviation at a 4 Hz rate (wow), for 1 s at 48 kHz; right channel lags by 45°
            const double fs = 48000, f0 = 3150, dev = 6, fm = 4;
            // 48000 samples are 1 s at fs, which covers four full 4 Hz modulation cycles.
            int n = 48000;
            double[] left = new double[n], right = new double[n];
            for (int i = 0; i < n; i++)
            {
                double t = i / fs;
                // The derivative of theta divided by 2π gives an instantaneous frequency of f0 +
                // dev·sin(2π·fm·t), which swings between 3144 and 3156 Hz.
                double theta = 2 * Math.PI * f0 * t - dev / fm * Math.Cos(2 * Math.PI * fm * t);
                left[i] = Math.Sin(theta);
                right[i] = Math.Sin(theta - Math.PI / 4);
            }

            WowAndFlutter visualizer = new WowAndFlutter();
            try
            {
                Assert.True(window.Ui(() =>
                {
                    visualizer.Start(window.Form);
                    // The first two arrays are zero-filled, and only the last two carry the tone.
                    return visualizer.ShowData(new AcqSettings(), new double[n], new double[n], left, right);
                }));

                Assert.InRange(Number(Cell("Frequency", 1)), f0 - 0.01, f0 + 0.01);
                // The peak is f0 + dev = 3156 Hz, and the next line checks the trough at f0 − dev
                // = 3144 Hz, each within 0.3 Hz.
                Assert.InRange(Number(Cell("Max voltage", 1)), f0 + dev - 0.3, f0 + dev + 0.3);
                Assert.InRange(Number(Cell("Min voltage", 1)), f0 - dev - 0.3, f0 - dev + 0.3);
                Assert.InRange(Number(Cell("Absolute Distortion", 1)), dev * 0.99, dev * 1.01);
                // dev / f0 = 6 / 3150 ≈ 0.0019, read here as about 0.19 percent.
                Assert.InRange(Number(Cell("Relative Distortion", 1)), 0.189, 0.192);
                // The π/4 lag of the right channel corresponds to 45°.
                Assert.InRange(Number(Cell("Phase", 2)), 44.5, 45.5);
            }
            finally
            {
                window.Ui(() => OpenForm()?.Close());
            }
        }
    }
}
