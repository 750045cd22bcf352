/*
 * Runs a distortion-versus-output-power test on the analyzer and plots distortion against load
 * power. Configure loads the saved parameters, shows an edit dialog and, on OK, saves them and
 * builds the list of output levels. Run walks that list, so it needs Configure first; at each
 * level it drives the analyzer and stores the distortion and the computed load power into the
 * point. Graph then reads the same list, up to any early abort.
 */
using RalleTra.TestPlugins.PlotLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZedGraph;
using static ZedGraph.Axis;

namespace RalleTra.TestPlugins.PwrThdVersusPower
{
    public class PwrThdVersusPower : ITestClass
    {
        private Settings settings;
        private List<TestPoint> testPoints;

        public PwrThdVersusPower()
        {
            settings = new Settings();
        }

        public object GetSettings()
        {
            return settings;
        }

        public string GetMenuName()
        {
            return GetType().Name;
        }

        public bool IsQAProvided()
        {
            return true;
        }

        public string GetDescription()
        {
            return GetType().Name + "Description";
        }

        /// <summary>
        /// No checks are made, so the result is always successful.
        /// </summary>
        public async Task<TestResult> IsReady()
        {
            var retValue = new TestResult();

            try
            {
                retValue.Successful = true;
            }
            catch (Exception ex)
            {
                retValue.Successful = false;
                retValue.ErrorMessage = ex.Message;
            }

            return retValue;
        }

        public TestResult Configure()
        {
            // Parameters are kept in the temp folder under the class name, so each test type has
            // its own file.
            var filename = Path.GetTempPath() + GetType().Name + ".json";

            if (File.Exists(filename))
            {
                try
                {
                    settings = Utils.LoadXml<Settings>(filename);
                }
                catch (Exception ex)
                {
                    // A file that fails to load is deleted after the message is shown, and the
                    // dialog then edits the settings object already held.
                    MessageBox.Show(string.Format("InvalidParamsMsg {0}: {1}", filename, ex.Message));
                    File.Delete(filename);
                }
            }
            else
            {
                settings = new Settings();
            }

            var dlg = new AutobuildUi.DlgObjectEdit(GetType().Name + " Params", settings, "");

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Utils.SaveXml(settings, filename);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("ParamSaveError {0}: {1}", filename, ex.Message));
                }

                // The points are rebuilt only when the dialog is accepted; on cancel, any earlier
                // list is left as it was.
                testPoints = new List<TestPoint>();

                // The step is rounded to a whole number before the loop. For example, 2.4 becomes
                // 2, and a sweep from -10 to 0 then gives -10, -8, -6, -4, -2 and 0. The stop
                // level is included only when it falls exactly on a step.
                settings.IncLevel = Math.Round(settings.IncLevel);

                for (var level = settings.StartLeveDbv;
                    level <= settings.StopLevelDbv;
                    level += settings.IncLevel)
                {
                    testPoints.Add(new TestPoint() { OutputLevelDbv = UnitConversion.LinearToDb(level, settings.Units.Amplitude) });
                }

                return new TestResult() { Successful = true };
            }

            return new TestResult() { Successful = false };
        }

        public async Task Run(Action<string> statusUpdateCallback, CancellationToken ct)
        {
            if (settings.SettingsFileName != "")
            {
                await Analyzer.Restore(settings.SettingsFileName);
            }

            if (testPoints.Count == 0)
            {
                return;
            }

            // Offset is the input reading at 1000 Hz minus the first requested output level, which
            // is the gain between output and input. For example, output -10 read back as 16 gives
            // 26. It stays 0 when auto-ranging is off.
            double offset = 0.0;
            if (settings.AutosetInputRange)
            {
                await Analyzer.SetInputLevel(AppState.Engine.AllBins.Max(), true);
                await Analyzer.SetOutput(1000, testPoints[0].OutputLevelDbv, true);
                await Analyzer.DoAcquisition();
                var measuredLevel = await Analyzer.MeasureLevel(900, 1100);
                offset = measuredLevel.Left - testPoints[0].OutputLevelDbv;
            }

            for (int curTestPoint = 0;
                curTestPoint < testPoints.Count;
                ++curTestPoint)
            {
                ct.ThrowIfCancellationRequested();

                statusUpdateCallback?.Invoke(string.Format("Point {0} of {1}", curTestPoint + 1, testPoints.Count));

                await Analyzer.SetOutput(settings.TestFrequency, testPoints[curTestPoint].OutputLevelDbv, true);

                // This is the expected input level for the point, rounded to whole dB. For
                // example, output -4 plus adder 6 plus offset 26 gives 28.
                var requestedLevel = (int)Math.Round(
                    testPoints[curTestPoint].OutputLevelDbv +
                    settings.InputLevelAdder +
                    offset);

                // use RalleTra's range-detector to set the correct input range
                if (settings.AutosetInputRange)
                {
                    await Analyzer.SetInputLevel(requestedLevel, true);
                }

                // Ensure we have the proper range (shouldn't be an issue, but sometimes is)
                await Analyzer.DoAcquisition();

                // The peak search and the level reading both use a window of ±10% around the test
                // frequency, such as 900–1100 Hz for 1000 Hz. The Left value of the peak found
                // becomes the fundamental for the distortion measurement.
                var fundamental = await Analyzer.MeasurePeakFrequency(.9 * settings.TestFrequency, 1.1 * settings.TestFrequency);

                // This level is converted to volts RMS, squared and divided by LoadImpedance to
                // give watts; for example, 2.83 Vrms into 8 ohms is about 1 W.
                var freqSpectrum = await Analyzer.MeasureLevel(.9 * settings.TestFrequency, 1.1 * settings.TestFrequency);

                Analyzer.MeasurementResult harmonicSpectrum;

                // Capture total (or "partial") harmonic spectrum
                if (settings.IsTHDpN)
                {
                    // THD+N is measured from 20 up to MeasurementStop; the other branch takes
                    // harmonics only, up to the same limit.
                    harmonicSpectrum = await Analyzer.MeasureThdN(fundamental.Left, 20, settings.MeasurementStop);
                }
                else
                {
                    harmonicSpectrum = await Analyzer.GetHarmonicDistortion(fundamental.Left, settings.MeasurementStop);
                }

                // assessed "post-calculation" level as measured by DUT
                testPoints[curTestPoint].distortion = harmonicSpectrum;

                // actual loadpower in watts, left and right channel
                testPoints[curTestPoint].loadPowerWatts = new Analyzer.MeasurementResult()
                {
                    Left = (Math.Pow(UnitConversion.DbToLinear(freqSpectrum.Left, AmplitudeUnits.Vrms), 2)) / settings.LoadImpedance,

                    Right = (Math.Pow(UnitConversion.DbToLinear(freqSpectrum.Right, AmplitudeUnits.Vrms), 2)) / settings.LoadImpedance
                };

                // early-bail-out if power and thd exceed the limits specified in the settings
                // if not explored further, the plot will be "cut off" at that point, not extended to the end of teh test-range
                if (settings.EnableEarlyAbort)
                {
                    // use max(L, R) if PlotRightChannel
                    var maxPow = Math.Max(testPoints[curTestPoint].loadPowerWatts.Left,
                        (settings.PlotRight) ? testPoints[curTestPoint].loadPowerWatts.Right : double.MinValue);
                    // When PlotRight is off, the right channel is replaced by double.MinValue, so
                    // only the left values decide the abort.
                    var maxThd = Math.Max(testPoints[curTestPoint].distortion.Left,
                        (settings.PlotRight) ? testPoints[curTestPoint].distortion.Right : double.MinValue);

                    // The loop stops only when power and distortion both pass their limits. Later
                    // points keep a null distortion, which Graph uses to cut the plot short.
                    if ((maxPow > settings.AbortMinPower) &&
                        (maxThd > settings.AbortMaxThdDb))
                    {
                        break;
                    }
                }
            }

            // Clears the status text after the sweep ends or aborts early; a cancellation
            // exception skips this step.
            statusUpdateCallback?.Invoke("");
        }

        public void Graph()
        {
            var existingGraph = DlgGraph.PromptOpenExisting(PlotTypes.LinearVersusLog);

            if (existingGraph == null)
            {
                return;
            }

            var ptLevel = new PointPairList();
            var rptLevel = new PointPairList();

            // TakeWhile stops at the first point with no distortion result, so points never
            // measured after an early abort are left out. Both channel lists are filled even when
            // only the left trace is drawn.
            foreach (TestPoint pt in testPoints.TakeWhile(p => p.distortion != null)) // cut off at an early abort
            {
                ptLevel.Add(new PointPair(pt.loadPowerWatts.Left, pt.distortion.Left));
                rptLevel.Add(new PointPair(pt.loadPowerWatts.Right, pt.distortion.Right));
            }

            existingGraph.AddY1Trace(settings.SeriesName + " ThdDbTrace", ptLevel, System.Drawing.Color.Blue, 2, false);

            if (settings.PlotRight)
            {
                existingGraph.AddY1Trace(settings.SeriesName + " ThdDbTraceRight", rptLevel, System.Drawing.Color.Red, 2, false);
            }

            // The Y1 axis is fixed from -130 to 0, and its titles follow the THD+N or
            // harmonics-only choice made in Run.
            existingGraph.Y1Max = 0.0;
            existingGraph.Y1Min = -130.0;
            existingGraph.XTitle = "LoadPowerWatts";
            existingGraph.Y1Title = (settings.IsTHDpN ? "ThdDb" : "HdDb");
            existingGraph.ActivateY2PercentTrackingAxis((settings.IsTHDpN ? "ThdPct" : "HdPct"));
            existingGraph.Redraw();
            existingGraph.Show();
        }
    }
}
