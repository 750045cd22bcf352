/*
 * Measures amplitude against frequency with an exponential chirp and plots the result. Run
 * optionally loads an analyzer settings file, starts the chirp, measures at the configured output
 * level, stops generation and keeps the frequency data in mResult. Graph turns each channel into a
 * dB spectrum and plots it against frequency in Hz. When PlotAsGain is set, Graph shifts the
 * spectrum by the output level so it reads as gain. Configure stores and restores settings in the
 * temp folder in the same way as the other test plugins. Graph depends on mResult, so it must
 * follow a completed Run.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Numerics;
using System.Threading.Tasks;
using System.Threading;
using RalleTra.TestPlugins.PlotLib;
using ZedGraph;

namespace RalleTra.TestPlugins.AmpFrequencyResponseChirp
{
    public class AmpFrequencyResponseChirp : ITestClass
    {
        Settings mSettings;
        /// <summary>
        /// Frequency data from the last completed Run, read by Graph.
        /// </summary>
        Analyzer.ChannelData mResult;

        public AmpFrequencyResponseChirp()
        {
            mSettings = new Settings();
        }

        public object GetSettings()
        {
            return mSettings;
        }

        public string GetMenuName()
        {
            return ("Amplitude Frequency Response Chirp (fast)");
        }

        public bool IsQAProvided()
        {
            // This is a RalleTra Provided Test and will be listed in the menu!
            return true;
        }

        public string GetDescription()
        {
            return "Amplitude/Frequency Response using a chirp.";
        }

        public async Task<TestResult> IsReady()
        {
            var outcome = new TestResult();
            try
            {
                outcome.Successful = true;
            }
            catch (Exception ex)
            {
                outcome.Successful = false;
                outcome.ErrorMessage = ex.Message;
            }

            return outcome;
        }

        /// <summary>
        /// Loads the last saved settings or falls back to defaults, and deletes an unreadable file.
        /// It saves the settings only when the dialog returns OK.
        /// </summary>
        public TestResult Configure()
        {

            // Where we store the most recently save settings
            var mruFile = Path.GetTempPath() + GetType().Name + "-Settings.json";

            // load the settings from disk, assuming they've been saved before.
            if (File.Exists(mruFile))
            {
                try
                {
                    mSettings = Utils.LoadXml<Settings>(mruFile);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Load default settings from '{mruFile}' failed with this error: '{ex.Message}'.\nDefault settings will be loaded and used.");
                    // delete the file so it doesn't ever bother us again.
                    File.Delete(mruFile);
                }
            }
            else
                mSettings = new Settings();

            var dlg = new AutobuildUi.DlgObjectEdit(GetType().Name + " Settings", mSettings, "");
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // SAVE the most recent settings away for next time.
                try
                {
                    Utils.SaveXml<Settings>(mSettings, mruFile);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Overwrite '{mruFile}' failed with this error: '{ex.Message}'.\nNew settings will not be saved.");
                }
                return new TestResult { Successful = true };
            }
            else
                return new TestResult { Successful = false };
        }

        public async Task Run(Action<string> statusUpdateCallback, CancellationToken ct)
        {
            if (mSettings.SettingsFileName != "")
                await Analyzer.LoadSettingsFromFile(mSettings.SettingsFileName);
            // Cancellation is checked only between steps, never during an awaited analyzer call.
            ct.ThrowIfCancellationRequested();

            statusUpdateCallback?.Invoke("Running...");

            // First generate the chirp
            await Analyzer.QaGenerate(OutputSources.ExpoChirp);

            // second take the measurement
            await Analyzer.QaMeasure(UnitConversion.LinearToDb(mSettings.OutputLevel, mSettings.Units.Amplitude), 0, mSettings.SmoothingDenominator, mSettings.RightAsReference, mSettings.PlotAsGain);

            // third stop the generation
            await Analyzer.QaGenerateStop();
            // Checked only after QaGenerateStop, so a cancelled run never leaves the chirp
            // playing.
            ct.ThrowIfCancellationRequested();

            // Kept in a field so Graph can plot it later without measuring again.
            mResult = await Analyzer.QaGetFrequencyData();

            statusUpdateCallback?.Invoke("");
        }

        /// <summary>
        /// Call to graph the data
        /// </summary>
        public void Graph()
        {
            // See if existing graph
            var graph = DlgGraph.PromptOpenExisting(PlotTypes.LinearVersusLog);
            if (graph == null)
                return;

            double refLevel;
            // With PlotAsGain, the output level in dB is subtracted from every bin, e.g. an output
            // level that converts to -20 dB adds +20 dB, so the plot reads as gain.
            if (!mSettings.PlotAsGain)
                refLevel = 0;
            else
                refLevel = -UnitConversion.LinearToDb(mSettings.OutputLevel, mSettings.Units.Amplitude);
            // BinSize is the frequency step between points, so point i sits at i × BinSize Hz.
            var l = GraphView.MakePPL(ArrayHelpers.AddConstant(SignalExtensions.ToDecibelSpectrum(mResult.Left), refLevel), mResult.BinSize);
            var r = GraphView.MakePPL(ArrayHelpers.AddConstant(SignalExtensions.ToDecibelSpectrum(mResult.Right), refLevel), mResult.BinSize);

            // Trace1
            graph.AddY1Trace($"{this.mSettings.SeriesName} Left", l, Color.Blue, 2, false);
            // The left channel is always plotted; the right trace is added only when PlotRight is
            // set.
            if (mSettings.PlotRight)
                graph.AddY1Trace($"{this.mSettings.SeriesName} Right", r, Color.Red, 2, false);

            // Set Graph Limits
            graph.Y1Max = 0;
            // The Y axis is fixed at -130 to 0 dB, so values above 0 dB fall off the top of the
            // plot.
            graph.Y1Min = -130;
            graph.XTitle = "Hz";
            // The axis title follows the same PlotAsGain choice as the offset applied above.
            graph.Y1Title = mSettings.PlotAsGain ? "Gain (dB)" : "Level (dB)";

            graph.Redraw();
            graph.Show();
        }
    }
}
