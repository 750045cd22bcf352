/*
 * Measures a power amplifier's output impedance across frequency by playing the same sine sweep
 * into two different device load impedances and comparing the levels measured in each pass.
 * Configure loads or edits the settings and builds two matching frequency lists. Run plays and
 * measures every point, first with the first-pass load and then with the second. Graph turns each
 * same-index pair of measurements into impedance values and plots them. The calls must come in
 * that order, since Configure creates the lists and Run fills in their measurements.
 */
using AutobuildUi;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZedGraph;
using System.IO;
using System.Numerics;
using RalleTra.TestPlugins;
using RalleTra.TestPlugins.PlotLib;
using System.Linq;

namespace RalleTra.TestPlugins.PwrOutputImpedance_Q45x
{
    public class PwrOutputImpedance_Q45x : ITestClass
    {
        /// <summary>
        /// Configure replaces this object when it loads the saved XML, and Run and Graph read
        /// whichever object is current.
        /// </summary>
        private Settings settings;

        #region Public Methods

        public PwrOutputImpedance_Q45x()
        {
            settings = new Settings();
        }

        public object GetSettings()
        {
            return settings;
        }

        public string GetMenuName()
        {
            return "Power Amp Output Impedance";
        }
        public bool IsQAProvided()
        {
            return true;
        }
        public string GetDescription()
        {
            return "This test-plugin drives a QA450/QA455 to use a small-signal, THD7 sine-sweep using a Smaart-like technique." +
                " Se the help for more details. ";
        }

        public async  Task<TestResult> IsReady()
        {
            TestResult t = new TestResult(); t.Successful = true;
            // Both checks run even when the first one fails, so the not-connected message
            // overwrites the version message, and SetDefaults is awaited in either case.
            try
            {
                // Check version is at least 1.31
                if (await DeviceClient.GetVersion() < 1.31)
                {
                    t.ErrorMessage = "This test-plugin only works with QA450 firmware at version 1.31";
                    t.Successful = false;
                }

                // Check that we are connected to a QA450/455
                if (await DeviceClient.IsConnected() == false)
                {
                    t.ErrorMessage = "Not connected with an appropriate device (QA405/QA450)";
                    t.Successful = false;
                }

                // Set the app back to defaults (in case some other test-plugin changed it)
                await DeviceClient.SetDefaults();
            }
            catch(Exception ex)
            {
                // An exception from any device call marks the plugin as not ready and keeps the
                // exception's message.
                t.Successful = false;
                t.ErrorMessage = ex.Message + Environment.NewLine + "IsReady exception.";
            }

            return t;
        }

        public TestResult Configure()
        {
            // Settings persist as XML in the temp folder under the class name.
            var sf = Path.GetTempPath() + GetType().Name + ".settings";
            if (File.Exists(sf))
            {
                try
                {
                    settings = Utils.LoadXml<Settings>(sf);
                }
                catch (Exception ex)
                {
                    // An unreadable file is reported and deleted, and the settings object already
                    // in use stays as it was.
                    MessageBox.Show(String.Format("Cannot load settings from file\n{0}\nException: {1}", sf, ex.Message));
                    File.Delete(sf);
                }
            }
            else
            {
                settings = new Settings();
            }

            DlgObjectEdit oe = new DlgObjectEdit(GetType().Name + " Settings", settings, "");

            if (oe.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Utils.SaveXml<Settings>(settings, sf);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(String.Format("Cannot save settings from file\n{0}\nException: {1}", sf, ex.Message));
                }

                // Both lists are rebuilt after every confirmed dialog and filled in lockstep with
                // the same frequencies and level, and Graph relies on this when it pairs them by
                // index.
                freqs = new List<SweepResult>();
                secondPassFreqs = new List<SweepResult>();
                if (settings.UsePointsPerOctave)
                {
                    // Each point is 2^(1/N) times the last; with N = 3 the factor is about 1.26,
                    // so a 20 Hz start gives 20, 25.2, 31.7 Hz and so on.
                    double stepFactor = Math.Pow(2, 1.0 / settings.PointsPerOctave);
                    for (double f = settings.StartFreqHz; f <= settings.StopFreqHz; f *= stepFactor)
                    {
                        // Each frequency goes through Utils.Clamp with 0.499 times the sample rate
                        // and 1 as bounds, and the level is the output setting converted to dB in
                        // the chosen amplitude unit.
                        freqs.Add(new SweepResult() { FrequencyHz = Utils.Clamp(f, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1), 
                            LevelDbv = UnitConversion.LinearToDb( settings.OutputLevel, settings.Units.Amplitude)});
                        secondPassFreqs.Add(new SweepResult()
                        {
                            FrequencyHz =  Utils.Clamp(f, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1),
                            LevelDbv = UnitConversion.LinearToDb(settings.OutputLevel, settings.Units.Amplitude)
                        });
                    }
                }
                else
                {
                    // This loop stops below the stop frequency; for example, 20 to 100 Hz in 30 Hz
                    // steps gives 20, 50 and 80 Hz.
                    for (double f= settings.StartFreqHz; f<settings.StopFreqHz; f += settings.HzPerStep)
                    {
                        freqs.Add(new SweepResult()
                        {
                            FrequencyHz = Utils.Clamp(f, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1),
                            LevelDbv = UnitConversion.LinearToDb(settings.OutputLevel, settings.Units.Amplitude)
                        });
                        secondPassFreqs.Add(new SweepResult()
                        {
                            FrequencyHz = Utils.Clamp(f, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1),
                            LevelDbv = UnitConversion.LinearToDb(settings.OutputLevel, settings.Units.Amplitude)
                        });
                    }
                }

                // The stop frequency is appended after either loop so that every sweep ends on it;
                // when the octave grid lands exactly on it, it appears twice.
                freqs.Add(new SweepResult()
                {
                    FrequencyHz = Utils.Clamp(settings.StopFreqHz, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1),
                    LevelDbv = UnitConversion.LinearToDb(settings.OutputLevel, settings.Units.Amplitude)
                }); ;

                secondPassFreqs.Add(new SweepResult()
                {
                    FrequencyHz = Utils.Clamp(settings.StopFreqHz, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1),
                    LevelDbv = UnitConversion.LinearToDb(settings.OutputLevel, settings.Units.Amplitude)
                }); ;

                return new TestResult()
                {
                    Successful = true
                };
            }
            else
            {
                // Cancelling the dialog leaves in place the lists from any earlier Configure.
                return new TestResult()
                {
                    Successful = false
                };
            }

        }

        public async Task Run(Action<string> statusUpdateCallback, CancellationToken ct)
        {
            // A non-empty name loads that analyzer settings file before any tone is played.
            if (settings.SettingsFileName != "")
            {
                await Analyzer.LoadSettings(settings.SettingsFileName);
            }

            // first set the impedance
            await DeviceClient.SetImpedance((int)settings.LoadImpedanceFirstPass);

            for (int i=0; i<freqs.Count; i++)
            {
                // A cancellation throws out of Run before the final SetImpedance(0) is reached.
                ct.ThrowIfCancellationRequested();
                // The counter runs across both passes, so with 10 points per list the first pass
                // shows 1/20 to 10/20 and the second pass 11/20 to 20/20.
                statusUpdateCallback?.Invoke(String.Format("{0} / {1}", i + 1, freqs.Count + secondPassFreqs.Count));


                await Analyzer.PlaySineTone(freqs[i].FrequencyHz, freqs[i].LevelDbv, true);
                await Analyzer.DoAcquisition();

                // RMS is taken from 1 Hz up to 95 kHz passed through the same clamp; at a 96 kHz
                // sample rate the 0.499 bound is 47,904 Hz. The left and right results are later
                // used by computeZ.
                var dB = await Analyzer.MeasureRms(1, Utils.Clamp(95000, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1));
                freqs[i].Measurement = dB;
            }

            // now, set the other impedance
            await DeviceClient.SetImpedance((int)settings.LoadImpedanceSecondPass);

            for (int i=0;i<secondPassFreqs.Count;i++)
            {
                ct.ThrowIfCancellationRequested();
                statusUpdateCallback?.Invoke(String.Format("{0} / {1}", freqs.Count + i + 1, freqs.Count + secondPassFreqs.Count));

                await Analyzer.PlaySineTone(secondPassFreqs[i].FrequencyHz, secondPassFreqs[i].LevelDbv, true);
                await Analyzer.DoAcquisition();

                var dB = await Analyzer.MeasureRms(1, Utils.Clamp(95000, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1));
                secondPassFreqs[i].Measurement = dB;
            }

            // kill the output ASAP
            await DeviceClient.SetImpedance(0);

            statusUpdateCallback?.Invoke("");
            return ;
        }

        public void Graph()
        {
            // Returns without plotting when no graph comes back from the prompt.
            DlgGraph g = DlgGraph.PromptOpenExisting(PlotTypes.LinearVersusLog);
            if (g == null)
            {
                return;
            }

            PointPairList plDrive = new PointPairList();
            PointPairList plResponse = new PointPairList();

            

            // Pairs entries by index, so it depends on both lists having been built together in
            // Configure and measured in Run.
            for (int i=0; i<freqs.Count; i++)
            {
                var fl1 = freqs[i];
                var fl2 = secondPassFreqs[i];
                double Z1 = settings.LoadImpedanceFirstPass;
                double Z2 = settings.LoadImpedanceSecondPass;

                computeZ(fl1, fl2, Z1, Z2, out double zOut, out double zAmp);

                plDrive.Add(new PointPair(freqs[i].FrequencyHz, zOut));
                plResponse.Add(new PointPair(freqs[i].FrequencyHz, zAmp));
            }

            // The left-channel result is always drawn as zOut, while the right-channel zAmp trace
            // is drawn only when PlotRight is set.
            g.AddY1Trace(settings.SeriesName + " zOut", plDrive, Color.Blue, 2, false);
            if (settings.PlotRight)
            {
                g.AddY1Trace(settings.SeriesName + " zAmp", plResponse, Color.Red, 2, false);
            }
            // The Y axis is fixed at 0 to 2, so larger impedances lie above the visible range.
            g.Y1Max = 2.0;
            g.Y1Min = 0;
            g.Y1Title = "Zout []";
            g.XTitle = "Hz";
            g.Redraw();
            g.Show();

            return;
        }

        private List<SweepResult> freqs, secondPassFreqs;

        /// <summary>
        /// Converts each pass's dB reading to linear and passes the loads in swapped order, so the
        /// second-pass load becomes z1 and the first-pass load z2. The left channel yields zout and
        /// the right channel yields zamp.
        /// </summary>
        private void computeZ( SweepResult f1, SweepResult f2, double Z1, double Z2, out double zout, out double zamp)
        {
            zout = computeZout(SignalExtensions.FromDecibels(f1.Measurement.Left), SignalExtensions.FromDecibels(f2.Measurement.Left), Z2, Z1);
            zamp = computeZout(SignalExtensions.FromDecibels(f1.Measurement.Right), SignalExtensions.FromDecibels(f2.Measurement.Right), Z2, Z1);
        }

        // Output impedance from the voltages measured across the two known loads
        private double computeZout( double V1, double V2, double z1, double z2)
        {
            // With a first-pass load of 8 and a second-pass load of 4 (z1 = 4, z2 = 8) and V1 =
            // 1.0, V2 = 0.95, the numerator is 32 × -0.05 = -1.6 and the denominator is 4 - 7.6 =
            // -3.6, giving about 0.44. When V1·z1 equals V2·z2, the denominator is zero.
            double numerator = z1 * z2 * (V2 - V1);
            double denominator = V1 * z1 - V2 * z2;
            return numerator / denominator;
        }


        #endregion

    }
}
