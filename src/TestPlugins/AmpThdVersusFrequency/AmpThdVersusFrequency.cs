using AutobuildUi;
using RalleTra.TestPlugins.PlotLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RalleTra.TestPlugins.AmpThdVersusFrequency
{
    /// <summary>
    /// Configure builds MeasurementSequence grouped by level, with Index running 0, 1, 2 and so on.
    /// Graph depends on that grouping when it slices the list.
    /// </summary>
    public class AmpThdVersusFrequency : ITestClass
    {
        // Settings for the test. This is serialized to/from a settings file. UI elements are automatically created based on what is in the settings class
        // at runtime. See annotations/metadata for how to control the UI.
        Settings settings;

        // List of amp levels and frequencies to be measured
        List<SweepRecord> MeasurementSequence;

        public AmpThdVersusFrequency()
        {
            settings = new Settings();
        }

        // Called from the application to get the settings that will be used for the test
        public object GetSettings()
        {
            return settings;
        }

        // Called to get the name of the test class.
        public string GetMenuName()
        {
            return "Level vs Freq versus THD or THD+N";
        }

        // Is this a test provided by the maker of the analyzer, or is it something a third-party wrote and distributes.
        public bool IsQAProvided()
        {
            return true;
        }


        // Returns additional information about the plugin, typically information to help troubleshoot
        public string GetDescription()
        {
            return "Create a 2D plot with two 'Y' axes, one for Amplitude, the other for THD.";
        }


        // This gets called before a test is started. Useful for initializing objects and doing initial prep.
        // If there is an error, the test is not run
        public async Task<TestResult> IsReady()
        {
            // Always ready; no hardware state is checked.
            return new TestResult() { Successful = true };   
        }

        public TestResult Configure()
        {
            // First, prompt for settings
            var settingsFileName = System.IO.Path.GetTempPath() + this.GetType().Name + @"_Settings.json";

            // If there is an existing file, then load it
            if (System.IO.File.Exists(settingsFileName))
            {
                try
                {
                    settings = Utils.LoadXml<Settings>(settingsFileName);
                }
                catch (Exception exp)
                {
                    MessageBox.Show($"Error trying to load {settingsFileName} - defaults will be used. {exp.Message}");
                    System.IO.File.Delete(settingsFileName);
                }
            }
            else
            {
                settings = new Settings();
            }

            // Show UI
            DlgObjectEdit dlg = new DlgObjectEdit(this.GetType().Name + " - Configure", settings, "");

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Write latest settings
                try
                {
                    Utils.SaveXml<Settings>(settings, settingsFileName);
                }
                catch (Exception exp)
                {
                    // A failed save does not stop the run; the edited settings are still used for
                    // this session.
                    MessageBox.Show($"Error trying to save settings to {settingsFileName} - defaults will be used. {exp.Message}");
                }

                // And create the frequency - level list.
                MeasurementSequence = new List<SweepRecord>();

                // Starts at -1 so the first level gets Index 0. Graph uses these indexes as
                // sequence numbers.
                int sequenceNum = -1;
                for (double ampLevelDbv = settings.StartLevelDbv; ampLevelDbv <= settings.StopLevelDbv; ampLevelDbv += settings.IncLevel)
                {
                    sequenceNum++;
                    // Both branches use the same frequency rule for every level, so every level
                    // gets the same number of points. Graph relies on this.
                    if (settings.UsePointsPerOctave == true)
                    {
                        // Logarithmic

                        // Here is the ratio difference between points
                        var freqRatio = Math.Pow(2, 1.0 / (settings.PointsPerOctave));

                        // Start at the beginning and work our way up
                        for (double freq = settings.StartFreqHz; freq <= settings.StopFreqHz; freq *= freqRatio)
                        {
                            // Logarithmic steps include StopFreqHz when a step lands on it
                            // exactly. With 3 points per octave the ratio is about 1.26.
                            MeasurementSequence.Add(new SweepRecord()
                            {
                                FrequencyHz = Utils.Clamp(freq, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1),
                                LevelDbv = UnitConversion.LinearToDb(ampLevelDbv, settings.Units.Amplitude),
                                Index = sequenceNum,
                                Label = ampLevelDbv.ToString("0.0") // Series name is the amp level
                            });
                        }
                    }
                    else
                    {
                        // Linear
                        for (double freq = settings.StartFreqHz; freq < settings.StopFreqHz; freq += settings.HzPerStep)
                        {
                            // Linear steps stop below StopFreqHz, and no stop point is appended.
                            MeasurementSequence.Add(new SweepRecord()
                            {
                                FrequencyHz = Utils.Clamp(freq, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1),
                                LevelDbv = UnitConversion.LinearToDb(ampLevelDbv, settings.Units.Amplitude),
                                Index = sequenceNum,
                                Label = ampLevelDbv.ToString("0.0") // Series name is the amp level
                            });
                        }
                    }
                }

                return new TestResult() { Successful = true };
            }

            return new TestResult() { Successful = false };
        }

        // Called when the application wants a task to run
        public async Task Run(Action<string> statusUpdateCallback, CancellationToken ct)
        {
            // If we have settings, write them now
            if (settings.SettingsFileName != "")
            {
                await Analyzer.LoadSettingsFile(settings.SettingsFileName);
            }

            // If for some reason there are no measurements, return
            if (MeasurementSequence.Count == 0)
            {
                // Runs only after Configure has returned OK; otherwise MeasurementSequence is
                // null.
                return;
            }

            // If the user wants IN1 to be autoset, do it
            var adjustmentDb = 0.0;

            // Sets the widest input range, plays the first level at 1 kHz, and measures 900–1100
            // Hz. The difference between the measured and requested level is then applied to every
            // point's input range. For example, requesting -20 dBV and measuring -14 gives
            // adjustmentDb = 6.
            if (settings.AutosetInputRange == true)
            {
                // Need to ensure enough head room so set a high input level then autorange back down
                await Analyzer.SetInputRange((int)Enumerable.Max(AppState.Engine.AllBins), true);

                // This will stop capturing, set voltage, start capturing
                await Analyzer.SetOutput1Level(1000, MeasurementSequence[0].LevelDbv, true);

                // Init the windowing functions, amp among other things
                await Analyzer.DoAcquisition();

                // Get the required input range
                var inputVoltage = await Analyzer.MeasureLevel(900, 1100);

                // Calculate the difference between requested and what input range is required to measure the response
                adjustmentDb = inputVoltage.Left - MeasurementSequence[0].LevelDbv;
            }

            for (var i=0; i<MeasurementSequence.Count; i++)
            {
                ct.ThrowIfCancellationRequested();

                statusUpdateCallback?.Invoke($"Measuring point {i + 1} of {MeasurementSequence.Count}");

                // And the requested output amplitude
                var inputRangeDbv = (int)Math.Round(MeasurementSequence[i].LevelDbv + settings.InputLevelAdder + adjustmentDb);

                // Set the input range if the user wants
                if (settings.AutosetInputRange == true)
                {
                    // The range is rounded to whole dB. For example, -20 dBV with InputLevelAdder
                    // 10 and adjustmentDb 6 gives -4.
                    await Analyzer.SetInputRange(inputRangeDbv, true);
                }

                // This will stop capturing, set voltage, start capturing
                await Analyzer.SetOutput1Level(MeasurementSequence[i].FrequencyHz, MeasurementSequence[i].LevelDbv, true);

                // Init the windowing functions, amp among other things
                await Analyzer.DoAcquisition();

                // Take data for our frequency and level
                var fundamental = await Analyzer.MeasurePeakFrequency(AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq);

                // Idenity measured for harmonic distortion method
                if (settings.IsTHDpN == true)
                {
                    // Only the left channel's peak frequency is passed on as the fundamental.
                    var thdpn = await Analyzer.GetTHDpN(fundamental.Left, AppState.AppSettings.MeasureStartFreq, AppState.AppSettings.MeasureStopFreq);

                    MeasurementSequence[i].Result = thdpn;
                }
                else
                {
                    var thd = await Analyzer.GetTHD(fundamental.Left, AppState.AppSettings.MeasureStopFreq);

                    MeasurementSequence[i].Result = thd;
                }
            }

            // Let teh calling application know that UI updates, like plots, should happen
            statusUpdateCallback?.Invoke("");
        }

        public void Graph()
        {
            // Delegate the task of creating the graph to DlgGraph. Do not call any properties or methods that take place after DlgGraph exits
            var graph = DlgGraph.PromptOpenExisting(PlotTypes.LinearVersusLog); // Create a linear-log graph
            if (graph == null)
            {
                return; // User hit cancel, so return immediately. Don't do anymore 
            }

            // Get the number of unique series
            List<int> numberOfSequences = MeasurementSequence.Select(x => x.Index).Distinct().ToList();

            // Go through the number of unique series, and then find all measurements per each sequence. 
            for (int seq = 0; seq < numberOfSequences.Count; seq++)
            {
                // For each sequence, we have the same # of frequency points
                var count = MeasurementSequence.Where(c => c.Index == seq).Count();

                // count is the same for every level, so level seq occupies entries seq × count to
                // seq × count + count − 1.
                var pplTHD = new ZedGraph.PointPairList();
                var pplTHDRight = new ZedGraph.PointPairList();

                SweepRecord pt = null;

                // write all frequencies and amplitudes per the sequence step
                for (var j=0; j< count; j++)
                {
                    // For example, with 31 points per level, the third level (seq 2) starts at
                    // entry 62.
                    pt = MeasurementSequence[seq * count + j];
                    pplTHD.Add(new ZedGraph.PointPair(pt.FrequencyHz, pt.Result.Left));
                    pplTHDRight.Add(new ZedGraph.PointPair(pt.FrequencyHz, pt.Result.Right));
                }

                // Each level uses two consecutive colors, so the color list must hold at least
                // twice as many entries as there are levels.
                graph.AddY1Trace("THD @ " + pt.Label, pplTHD, graph.GetColorList()[seq * 2], 2, false);

                if (settings.PlotRight)
                {
                    graph.AddY1Trace("THD WBC @ " + pt.Label, pplTHDRight, graph.GetColorList()[seq * 2 + 1], 2, false);
                }
            }


            // Perform some formatting
            graph.Y1Max = 0;
            graph.Y1Min = -130;

            graph.XTitle = Localization.FrequencyHz;
            graph.Y1Title = settings.IsTHDpN ? "THD+N (dB)" : "THD (dB)";

            graph.ActivateY2PercentTrackingAxis(settings.IsTHDpN ? "THD+N (%)" : "THD (%)");

            graph.Redraw();
            graph.Show();
        }

    }
}
