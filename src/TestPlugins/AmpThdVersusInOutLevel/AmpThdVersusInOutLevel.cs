/*
 * Runs an amplifier distortion sweep as a test plugin. Configure loads saved defaults from a temp
 * file, lets the user edit them, saves them back and builds the test points from the start, stop
 * and increment levels. Run steps through those points: it sets the generator, optionally
 * autoranges the input, acquires, and stores each point's measured input level and THD or THD+N
 * result. Graph plots the stored results. The calls must come in that order, since Run reads the
 * points Configure creates and Graph reads the results Run stores.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RalleTra.TestPlugins.PlotLib;
using ZedGraph;

namespace RalleTra.TestPlugins.AmpThdVersusInOutLevel
{
    public class AmpThdVersusInOutLevel : ITestClass
    {
        /// <summary>
        /// Creating default settings here means GetSettings returns an object even before Configure
        /// runs.
        /// </summary>
        public AmpThdVersusInOutLevel()
        {
            _settings = new Settings();
        }
        public object GetSettings()
        {
            return _settings;
        }


        public string GetMenuName()
        {
            return "Amp THD vs In/Out Level";
        }

        public bool IsQAProvided() { return true; }


        public string GetDescription()
        {
            return "Measures and plots amplifier THD or THD+N versus input or output level. " +
                "Connect the amplifier to drive a load that is strictly resistive with zero reactance.";
        }


        /// <summary>
        /// No readiness check is made; any call reports success.
        /// </summary>
        public async Task<TestResult> IsReady()
        {
            try
            {
                return new TestResult { Successful = true };
            }
            catch (Exception e)
            {
                return new TestResult { Successful = false, ErrorMessage = e.Message };
            }
        }


        /// <summary>
        /// Default and load settings 
        /// </summary>
        public TestResult Configure()
        {
            // if there is a default settings file present, then try to load it. 
            // If the load fails, tell the user and delete the file.
            string defaultSettingsFileName = Path.GetTempPath() + GetType().Name + @"_Settings.json";

            // A file that fails to load is deleted, so the next Configure starts from fresh
            // defaults instead of failing again.
            if (File.Exists(defaultSettingsFileName))
            {
                try { _settings = Utils.LoadXml<Settings>(defaultSettingsFileName); }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Could not load default settings file {0} - \r\n" +
                        "MSG: {1} - \r\n" + "It will be deleted.", defaultSettingsFileName, ex.Message));
                    File.Delete(defaultSettingsFileName);
                }
            }
            else { _settings = new Settings(); }

            var dinput = new AutobuildUi.DlgObjectEdit(GetType().Name + @" Parameters", _settings, "");
            // On cancel the method returns before the test point list is rebuilt, so any list from
            // an earlier Configure stays in place.
            if (dinput.ShowDialog() != DialogResult.OK)
            {
                return new TestResult { Successful = false };

            }

            // serialize settings to the default settings file
            try { Utils.SaveXml(_settings, defaultSettingsFileName); }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Could not save default settings to {0} - \r\n" +
                    "MSG: {1}", defaultSettingsFileName, ex.Message));
            }

            // create test points list
            _testPoints = new List<TestPoint>();
            // Rounding makes the step a whole number of dB; for example, a start of -10, a stop of
            // 4 and an increment of 2.4 give a step of 2 and eight points: -10, -8 and so on up to
            // 4 inclusive.
            _settings.IncLevel = Math.Round(_settings.IncLevel);
            for (double lvl = _settings.StartLeveDbv; lvl <= _settings.StopLevelDbv; lvl += _settings.IncLevel)
            {
                // Each loop level is passed through UnitConversion.LinearToDb with the chosen
                // amplitude unit before it is stored.
                _testPoints.Add(new TestPoint { OutputLevelDbv = UnitConversion.LinearToDb(lvl, _settings.Units.Amplitude) });
            }

            return new TestResult { Successful = true };
        }


        private Settings _settings;
        /// <summary>
        /// Filled by Configure, then updated in place by Run with measured input levels and
        /// results; Graph reads it.
        /// </summary>
        private List<TestPoint> _testPoints;


        public async Task Run(Action<string> statusUpdateCallback, CancellationToken ct)
        {
            // if there is a settings file, load it into the analyzer.
            if (_settings.SettingsFileName != "") 
                await Analyzer.LoadSettingsFile(_settings.SettingsFileName);
            // Run needs Configure to have built the point list; with an empty sweep nothing is
            // measured.
            if (_testPoints.Count == 0) return;

            double offset = 0;
            if (_settings.AutosetInputRange)
            {
                // User requests autoset. First set the RalleTra to a known input level that is 
                // guaranteed to avoid saturating or clipping the input, 
                // irrespective of the level of the signal that the user will request for measurement. 
                // We then proceed to perform a measurement, and subsequently adjust the input level
                // to its appropriate range to perform the first measurement and reduce noise.
                await Analyzer.SetInputRange(Enumerable.Max(AppState.Engine.AllBins), true);
                await Analyzer.SetGenerator(1000, _testPoints[0].OutputLevelDbv, true);
                await Analyzer.DoAcquisition();


                var pre = await Analyzer.MeasureLevel(900, 1100);
                // The offset is the gain seen at the first level: if -10 was requested and 16 is
                // measured, the offset is 26.
                offset = pre.LeftDb - _testPoints[0].OutputLevelDbv;
            }

            for (int iLevel = 0; iLevel < _testPoints.Count; iLevel++)
            {
                // Cancellation is checked only between steps and throws, leaving later points
                // without a Measurement.
                ct.ThrowIfCancellationRequested();

                statusUpdateCallback?.Invoke(string.Format("Step {0} of {1}", iLevel + 1, _testPoints.Count));

                // set the generator frequency and level
                await Analyzer.SetGenerator(_settings.TestFrequency, _testPoints[iLevel].OutputLevelDbv, true);

                // Set input level
                if (_settings.AutosetInputRange)
                {
                    // Example: a level of -10, an adder of 18 and an offset of 26 give a range of
                    // 34, rounded to a whole number.
                    var inputRangeDbv = (int)Math.Round(_testPoints[iLevel].OutputLevelDbv + _settings.InputLevelAdder + offset);
                    await Analyzer.SetInputRange(inputRangeDbv, true);
                }
                // acquire
                await Analyzer.DoAcquisition();

                // measure the level around the test frequency
                var post = await Analyzer.MeasurePeakFrequency(0.90 * _settings.TestFrequency, 1.10 * _settings.TestFrequency);
                _testPoints[iLevel].InputLevelDbv = (await Analyzer.MeasureLevel(0.90 * _settings.TestFrequency, 1.10 * _settings.TestFrequency)).LeftDb;

                // measure the distortion 
                Analyzer.MeasurementResult res;
                if (_settings.IsTHDpN)
                {
                    // THD+N is measured from 20 Hz up to MeasurementStop.
                    res = await Analyzer.MeasureThdN(post.LeftDb, 20, _settings.MeasurementStop);
                }
                else
                {
                    res = await Analyzer.MeasureThd(post.LeftDb, _settings.MeasurementStop);
                }

                _testPoints[iLevel].Measurement = res;
            }

            statusUpdateCallback?.Invoke("");
        }


        /// <summary>
        /// Plot
        /// </summary>
        public void Graph()
        {
            DlgGraph graph = DlgGraph.PromptOpenExisting(PlotTypes.LinearVersusLinear);
            // Nothing is plotted if the user does not pick a graph.
            if (graph == null)
                return;

            PointPairList left = new PointPairList();
            PointPairList right = new PointPairList();

            for (int i = 0; i < _testPoints.Count; i++)
            {
                TestPoint tp = _testPoints[i];
                // The x value is the measured input level or the requested output level, depending
                // on PlotVsInput.
                double x = _settings.PlotVsInput ? tp.InputLevelDbv : tp.OutputLevelDbv;
                left.Add(new PointPair(x, tp.Measurement.LeftDb));
                right.Add(new PointPair(x, tp.Measurement.RightDb));
            }

            graph.AddY1Trace(_settings.SeriesName + Strings.Get(51160), left, Color.Blue, 2, false);
            if (_settings.PlotRight)
                graph.AddY1Trace(_settings.SeriesName + Strings.Get(51136), right, Color.Red, 2, false);

            // The Y axis is fixed at -130 to 0 dB whatever the data.
            graph.Y1Max = 0;
            graph.Y1Min = -130;
            graph.XTitle = _settings.PlotVsInput ? Strings.Get(51170) : Strings.Get(50504);
            graph.Y1Title = _settings.IsTHDpN ? Strings.Get(51086) : Strings.Get(51077);
            // Adds a percent axis titled with the THD or THD+N label.
            graph.ActivateY2PercentTrackingAxis(_settings.IsTHDpN ? Strings.Get(51129) : Strings.Get(51121));
            graph.Redraw();
            graph.Show();
        }
    }
}
