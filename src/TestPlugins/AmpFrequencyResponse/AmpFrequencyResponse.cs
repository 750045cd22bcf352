using RalleTra.TestPlugins.PlotLib;

using System.IO;
using ZedGraph;
using System;
using AutobuildUi;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RalleTra.TestPlugins.AmpFrequencyResponse
{
    /// <summary>
    /// Configure builds the measurement list, Run fills in each point's Measurement, and Graph
    /// plots the list. Run and Graph need a successful Configure first.
    /// </summary>
    public class AmpFrequencyResponse : ITestClass
    {
        // Save the supplied settings
        Settings _mySettings;

        // Storage of the measurements
        List<SweepPoint> measurements;

        /// <summary>
        /// Constructor
        /// </summary>
        public AmpFrequencyResponse()
        {
            _mySettings = new Settings();
        }

        /// <summary>
        /// Gets my settings
        /// </summary>
        /// <returns></returns>
        public object GetSettings()
        {
            return _mySettings;
        }

        /// <summary>
        /// Gets the test name
        /// </summary>
        /// <returns></returns>
        public string GetMenuName()
        {
            return "Frequency Response Voltage - AP Only";
        }

        /// <summary>
        /// Defines whether the test is provided by the vendor or not
        /// </summary>
        /// <returns></returns>
        public bool IsQAProvided()
        {
            return true;
        }

        /// <summary>
        /// Gets the description of the plugin.  Can be as long as you want, but avoid special characters.
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            return "Performs a frequency sweep using the amplitude analyzer. " +
                "After the measurements are made, your results are stored.  You may load your results and compare against a future measurement.";
        }


        /// <summary>
        /// Called periodically - you may check for status or update the GUI.  
        /// Return an error message (or "") if all is well as well as a value
        /// indicating whether the RalleTra is in the right state.
        /// </summary>
        /// <returns></returns>
        async public Task<TestResult> IsReady()
        {
            TestResult result = new TestResult();

            try
            {
                result.Successful = true;
            }
            catch (Exception ex)
            {
                // Some kind of exception happened
                result.Successful = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Called by the parent application when the configuration needs to be changed.
        /// Currently this means to display a modal dialog and let the user enter in settings.
        /// </summary>
        public TestResult Configure()
        {
            string objectName = Path.GetTempPath() + this.GetType().Name + ".txt";

            // If the file doesn't exist, create a default object
            if (File.Exists(objectName))
            {
                try
                {
                    _mySettings = Utils.LoadXml<Settings>(objectName);
                }
                catch (Exception ex)
                {
                    // After a failed load, _mySettings keeps its previous value, and the file is
                    // removed so the next Configure starts from defaults.
                    MessageBox.Show(String.Format("Failed to read [{0}].  Will delete it.  Error = [{1}]", objectName, ex.Message));
                    File.Delete(objectName);
                }
            }
            else
            {
                _mySettings = new Settings();
            }

            var dlg = new DlgObjectEdit(GetType().Name + "/RX Settings", _mySettings, "");
            // Cancel returns before the list is rebuilt, so any previous sweep and its results
            // remain.
            if (dlg.ShowDialog() != DialogResult.OK)
                return new TestResult { Successful = false };

            // Save the settings
            try
            {
                Utils.SaveXml(_mySettings, objectName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Failed to write settings [{0}].  Error = [{1}]", objectName, ex.Message));
            }

            // Build the frequency points
            {
                // Rebuilding the list on every OK discards results from earlier runs.
                measurements = new List<SweepPoint>();
                int freqCnt = -1;
                double voltsDbv = _mySettings.StartLevelDbv;
                // One frequency sweep per level; both ends are included. IncLevel must be positive
                // whenever StartLevelDbv ≤ StopLevelDbv, or this loop never ends.
                while (voltsDbv <= _mySettings.StopLevelDbv)
                {
                    freqCnt++;

                    if (_mySettings.UsePointsPerOctave)
                    {
                        // Ratio between neighbouring points. With 3 points per octave it is
                        // 2^(1/3) ≈ 1.26, so from 20 Hz the points are 20, 25.2, 31.7, 40 Hz and
                        // so on.
                        double mult = Math.Pow(2, 1.0 / _mySettings.PointsPerOctave);
                        var freq = _mySettings.StartFreqHz;
                        while (freq <= _mySettings.StopFreqHz)
                        {
                            // Frequency is held between 1 Hz and 0.499 × sample rate, which is
                            // 23,952 Hz at 48 kHz. The level is entered in the chosen units and
                            // stored in dBV.
                            measurements.Add(new SweepPoint { FrequencyHz = Utils.Clamp(freq, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1), LevelDbv = UnitConversion.LinearToDb(voltsDbv, _mySettings.Units.Amplitude) });

                            freq *= mult;
                        }
                    }
                    else
                    {
                        // The linear sweep stops short of StopFreqHz, and the point below adds it.
                        // HzPerStep must be positive.
                        for (double freq = _mySettings.StartFreqHz; freq < _mySettings.StopFreqHz; freq += _mySettings.HzPerStep)
                        {
                            measurements.Add(new SweepPoint { FrequencyHz = Utils.Clamp(freq, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1), LevelDbv = UnitConversion.LinearToDb(voltsDbv, _mySettings.Units.Amplitude) });
                        }
                    }

                    // Every level ends with a StopFreqHz point. If a logarithmic step lands
                    // exactly on StopFreqHz, that frequency appears twice.
                    measurements.Add(new SweepPoint { FrequencyHz = Utils.Clamp(_mySettings.StopFreqHz, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1), LevelDbv = UnitConversion.LinearToDb(voltsDbv, _mySettings.Units.Amplitude) });
                    voltsDbv += _mySettings.IncLevel;
                }
            }
            return new TestResult { Successful = true };
        }

        // Make the measurement
        async public Task Run(Action<string> statusUpdateCallback, CancellationToken ct)
        {
            // Reload settings (if this is supported)
            if (_mySettings.SettingsFileName != "")
            {
                await Analyzer.LoadSettingsFile(_mySettings.SettingsFileName);
            }

            // measurements is null until Configure has returned OK.
            for (int freqCnt = 0; freqCnt < measurements.Count; freqCnt++)
            {
                ct.ThrowIfCancellationRequested();

                // What's going on
                statusUpdateCallback?.Invoke(String.Format("Measuring {0}/{1}", freqCnt + 1, measurements.Count));

                // Make the measurement
                await Analyzer.SetGenerator(measurements[freqCnt].FrequencyHz, measurements[freqCnt].LevelDbv, true);
                await Analyzer.DoAcquisition();
                // RMS band from 1 Hz up to 95 kHz, limited to just under half the sample rate.
                var results = await Analyzer.ComputeRms(1.0, Utils.Clamp(95000, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1));

                measurements[freqCnt].Measurement = results;
            }

            // What's going on
            statusUpdateCallback?.Invoke("");
        }

        public void Graph()
        {
            // Prompt the user to open a previously saved file (or not)
            DlgGraph graph = DlgGraph.PromptOpenExisting(PlotLib.PlotTypes.LinearVersusLog);
            if (graph == null)
                return;

            PointPairList plotsLeft = new PointPairList();
            PointPairList plotsRight = new PointPairList();

            // With PlotAsGain, the requested dBV level is subtracted from the measurement. For
            // example, -10 dBV in and +10 dBV measured plots as 20 dB.
            for (int freqCnt = 0; freqCnt < measurements.Count; freqCnt++)
            {
                // Add this point
                plotsLeft.Add(new PointPair(measurements[freqCnt].FrequencyHz, measurements[freqCnt].Measurement.Left - (_mySettings.PlotAsGain ? measurements[freqCnt].LevelDbv : 0)));
                plotsRight.Add(new PointPair(measurements[freqCnt].FrequencyHz, measurements[freqCnt].Measurement.Right - (_mySettings.PlotAsGain ? measurements[freqCnt].LevelDbv : 0)));
            }

            graph.AddY1Trace(_mySettings.SeriesName + " Left Ch", plotsLeft, Color.Blue, 2, false);
            if (_mySettings.PlotRight)
                graph.AddY1Trace(_mySettings.SeriesName + " Right Ch", plotsRight, Color.Red, 2, false);

            // Always on the same scale
            graph.Y1Max = 0.0;
            // The axis limits are fixed, so traces from separate runs line up.
            graph.Y1Min = -130.0;

            // Always the same
            graph.XTitle = "Frequency (Hz)";
            graph.Y1Title = _mySettings.PlotAsGain ? "Amplitude (Gain dB)" : "Amplitude (dBV)";

            // Show
            graph.Redraw();
            graph.Show();
        }
    }
}
