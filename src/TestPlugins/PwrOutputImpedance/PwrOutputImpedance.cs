/*
 * Measures an amplifier's output impedance from two level sweeps across the same frequencies, one
 * with each of two load resistances, then plots the impedance computed per frequency. Configure
 * reads the settings cached as XML in the temp folder, lets the user edit them, saves them back
 * and builds two identical point lists. Run fills each point's Result, prompting the user to
 * change the load before each pass. Graph turns each pair of readings into an impedance. So
 * Configure must run before Run, and Run before Graph, or the lists are null or lack results.
 */
using AutobuildUi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZedGraph;
using RalleTra.TestPlugins;
using RalleTra.TestPlugins.PlotLib;

namespace RalleTra.TestPlugins.PwrOutputImpedance
{
    public class PwrOutputImpedance : ITestClass
    {

        /// <summary>
        /// Replaced by Configure, either with the cached XML copy or with defaults; the edit dialog
        /// then changes this object in place.
        /// </summary>
        private Settings set = new Settings();
        public object GetSettings()
        {
            return set;
        }
        public string GetMenuName()
        {
            return Strings.Get(49872);
        }
        public bool IsQAProvided()
        {
            return true;
        }


        public string GetDescription()
        {
            return Strings.Get(49869);
        }

        private List<CalibrationPoint> FirstPass;
        private List<CalibrationPoint> SecondPass;

        /// <summary>
        /// Nothing in the try block can throw, so this always reports ready.
        /// </summary>
        public async Task<TestResult> IsReady()
        {
            var tr = new TestResult();
            try
            {
                tr.Successful = true;
            }
            catch (Exception ex)
            {
                tr.Successful = false;
                tr.ErrorMessage = ex.Message;
            }

            return tr;
        }


        public TestResult Configure()
        {
            // The cache path is the temp folder plus the type name plus a suffix, so the same file
            // is reused on each run.
            string fileName = Path.GetTempPath() + GetType().Name + Strings.Get(50865);

            if (File.Exists(fileName))
            {
                try
                {
                    set = Utils.LoadXml<Settings>(fileName);
                }
                catch (Exception ex)
                {
                    // A cache that cannot be read is reported and deleted; set keeps its previous
                    // value and is then edited.
                    MessageBox.Show(string.Format(Strings.Get(50874), fileName, ex.Message));
                    File.Delete(fileName);
                }
            }
            else
            {
                set = new Settings();
            }

            var dlg = new DlgObjectEdit(GetType().Name + Strings.Get(51054), set, "");
            // On cancel the point lists are not rebuilt, so any lists from an earlier Configure
            // stay in place.
            if (dlg.ShowDialog() != DialogResult.OK)
                return new TestResult { Successful = false };

            try
            {
                Utils.SaveXml<Settings>(set, fileName);
            }
            catch (Exception ex)
            {
                // A failed save is only reported, and the sweep is still built from the edited
                // values.
                MessageBox.Show(string.Format(Strings.Get(50967), fileName, ex.Message));
            }

            FirstPass = new List<CalibrationPoint>();
            SecondPass = new List<CalibrationPoint>();

            // Both passes get identical frequency and level lists, so Graph can pair them by
            // index.
            if (set.UsePointsPerOctave)
            {
                // The ratio between steps is 2^(1/PointsPerOctave); with 3 points it is about
                // 1.26, giving 20, 25.2, 31.7 Hz and so on.
                var multiplier = Math.Pow(2, 1.0 / set.PointsPerOctave);
                double freqFrom = set.StartFreqHz;
                while (freqFrom < set.StopFreqHz)
                {
                    // Frequency is bounded by 1 and 0.499 times the sample rate, keeping it just
                    // under half the sample rate; the level is the same at every point.
                    FirstPass.Add(new CalibrationPoint { Frequency = Utils.Clamp(freqFrom,
                        AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1), Level = UnitConversion.LinearToDb(set.OutputLevel, set.Units.Amplitude) });
                    SecondPass.Add(new CalibrationPoint { Frequency = Utils.Clamp(freqFrom,
                        AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1), Level = UnitConversion.LinearToDb(set.OutputLevel, set.Units.Amplitude) });
                    freqFrom *= multiplier;
                }
            }
            else
            {
                // With 20 to 20000 Hz at 500 Hz per step, this gives 20, 520, and so on up to
                // 19520 Hz: 40 points.
                double freqFrom = set.StartFreqHz;
                while (freqFrom < set.StopFreqHz)
                {
                    FirstPass.Add(new CalibrationPoint { Frequency = Utils.Clamp(freqFrom,
                        AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1), Level = UnitConversion.LinearToDb(set.OutputLevel, set.Units.Amplitude) });
                    SecondPass.Add(new CalibrationPoint { Frequency = Utils.Clamp(freqFrom,
                        AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1), Level = UnitConversion.LinearToDb(set.OutputLevel, set.Units.Amplitude) });
                    freqFrom += set.HzPerStep;
                }
            }

            // The loop stops before reaching the stop frequency, so it is added here as the exact
            // last point; if start is not below stop, this is the only point.
            FirstPass.Add(new CalibrationPoint { Frequency = Utils.Clamp(set.StopFreqHz,
                AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1), Level = UnitConversion.LinearToDb(set.OutputLevel, set.Units.Amplitude) });
            SecondPass.Add(new CalibrationPoint { Frequency = Utils.Clamp(set.StopFreqHz,
                AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1), Level = UnitConversion.LinearToDb(set.OutputLevel, set.Units.Amplitude) });

            return new TestResult { Successful = true };

        }


        public async Task Run(Action<string> statusUpdateCallback, CancellationToken ct)
        {

            // An empty file name means the analyzer's current settings are kept.
            if (set.SettingsFileName != "")
            {
                await Analyzer.LoadSettings(set.SettingsFileName);
            }

            // Pauses so the user can fit the first load; the prompt includes that load's value in
            // ohms.
            MessageBox.Show(string.Format(Strings.Get(49988), set.LoadImpedanceFirstPass));

            for (int i = 0; i < FirstPass.Count; i++)
            {
                // Cancelling throws here and leaves the rest of the points without results.
                ct.ThrowIfCancellationRequested();
                // The count runs from 1 over both passes combined.
                statusUpdateCallback?.Invoke(string.Format(Strings.Get(50211), i + 1, FirstPass.Count + SecondPass.Count));
                await Analyzer.SetGenerator(FirstPass[i].Frequency, FirstPass[i].Level, true); //sets output level

                await Analyzer.DoAcquisition();
                // The RMS band is 1 Hz up to 95 kHz, capped below half the sample rate.
                var t1 = await Analyzer.MeasureRms(1, Utils.Clamp(95000, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1));

                FirstPass[i].Result = t1;
            }

            MessageBox.Show(string.Format(Strings.Get(49988), set.LoadImpedanceSecondPass));

            for (int i = 0; i < SecondPass.Count; i++)
            {

                ct.ThrowIfCancellationRequested();
                // Numbering carries on after the first pass.
                statusUpdateCallback?.Invoke(string.Format(Strings.Get(50211), FirstPass.Count + i + 1, FirstPass.Count + SecondPass.Count));
                await Analyzer.SetGenerator(SecondPass[i].Frequency, SecondPass[i].Level, true); //sets output level

                await Analyzer.DoAcquisition();
                var t1 = await Analyzer.MeasureRms(1, Utils.Clamp(95000, AppState.AppSettings.AcqSettings.SampleRate * 0.499, 1));

                SecondPass[i].Result = t1;
            }

            // Clears the status text when the sweep ends.
            statusUpdateCallback?.Invoke("");

        }

        public void Graph()
        {

            // Returns without plotting if the user picks no graph.
            var graph = DlgGraph.PromptOpenExisting(PlotTypes.LinearVersusLog);
            if (graph == null)
                return;


            var PL1 = new PointPairList();
            var PL2 = new PointPairList();

            for (int i = 0; i < FirstPass.Count; i++)
            {
                var PF = FirstPass[i];
                // Uses the same index in both lists, which match in length and frequency because
                // Configure builds them together.
                var PS = SecondPass[i];

                double LI1 = set.LoadImpedanceFirstPass;
                double LI2 = set.LoadImpedanceSecondPass;

                CalculateOutputImpedance(PF, PS, LI1, LI2, out double leftImpedance, out double rightImpedance);

                PL1.Add(new ZedGraph.PointPair(FirstPass[i].Frequency, leftImpedance));
                PL2.Add(new ZedGraph.PointPair(FirstPass[i].Frequency, rightImpedance));
            }

            graph.AddY1Trace(set.SeriesName + Strings.Get(51160), PL1, System.Drawing.Color.Blue, 2, false);
            if (set.PlotRight)
            {
                graph.AddY1Trace(set.SeriesName + Strings.Get(51136), PL2, System.Drawing.Color.Red, 2, false);
            }


            // The impedance axis is fixed from 0 to 2 ohms.
            graph.Y1Max = 2;
            graph.Y1Min = 0;
            graph.Y1Title = Strings.Get(49835);

            graph.XTitle = Strings.Get(10641);
            graph.Redraw();

            graph.Show();
        }


        private void CalculateOutputImpedance(CalibrationPoint Data1, CalibrationPoint Data2, double L1, double L2, out double left, out double right)
        {
            // Converts both dB readings back to linear levels before the calculation. The loads
            // are passed in swapped order, so Calculate's L1 receives the second-pass load.
            left = Calculate(SignalExtensions.FromDecibels(Data1.Result.LeftDb), SignalExtensions.FromDecibels(Data2.Result.LeftDb), L2, L1);
            right = Calculate(SignalExtensions.FromDecibels(Data1.Result.RightDb), SignalExtensions.FromDecibels(Data2.Result.RightDb), L2, L1);
        }


        /// <summary>
        /// With V1 and V2 measured across loads R1 and R2, solving V = E·R/(R+Z) for Z gives Z =
        /// R1·R2·(V2−V1)/(V1·R2−V2·R1). Example: Z = 0.1, R1 = 8, R2 = 4 and E = 1 give V1 ≈
        /// 0.98765 and V2 ≈ 0.97561, so the result is −0.38544 / −3.85426 = 0.1 ohm.
        /// </summary>
        private double Calculate(double B, double C, double L1, double L2)
        {

            var a = L1 * L2 * (C - B);
            var b = B * L1 - C * L2;


            // If V1/R1 equals V2/R2, the divisor is zero and the result is infinite or NaN.
            return a / b;
        }
    }
}
