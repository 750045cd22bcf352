/*
 * Plays a sine tone shaped by a three-level amplitude envelope while acquiring the response, then
 * graphs the acquired left channel against the generated signal as decaying-peak levels in dB.
 * Configure restores the last saved settings from a temp file, shows the edit dialog and saves
 * them again. Run builds the enveloped tone, keeps it in mSignals and starts generation with
 * acquisition. Graph reads that stored tone and the last acquired time data, so it must follow a
 * completed Run. Run may also double the shared acquisition buffer size until the whole envelope
 * fits, and that change stays in the application settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading.Tasks;
using System.Threading;
using RalleTra.TestPlugins.PlotLib;
using ZedGraph;

namespace RalleTra.TestPlugins.AmpDynamics
{
    /// <summary>
    /// Parameters edited through the autobuilt settings dialog and serialized by Configure; the
    /// seven times below are summed in Run to size the acquisition buffer.
    /// </summary>
    public class Settings
    {
        [Autobuild(FileNameCanBeEmpty = true, Index = 0, DisplayText = "RalleTra Settings File to Load", IsFileName = true)]
        public string SettingsFileName = "";

        [Autobuild(Index = 1, DisplayText = "Units")]
        public ConversionSetting Units = new ConversionSetting();

        [Autobuild(Index = 4, DisplayText = "Frequency (Hz)", MinValue = 1, MaxValue = 95000)]
        public double Frequency = 1000;

        [Autobuild(Index = 7)]
        public AutoBuildSpacer Spacer = new AutoBuildSpacer();

        /// <summary>
        /// The envelope runs in order: T1, Level 1 held for its duration, T2, Level 2, T3, Level 3,
        /// then the T4 tail.
        /// </summary>
        [Autobuild(Index = 10, DisplayText = "Transition Time T1 (seconds)", MinValue = 0, MaxValue = 1)]
        public double Transition1Time = 0.05; // sec

        // Level 1
        [Autobuild(Index = 11, DisplayText = "Level 1 [dBV]", MinValue = -100, MaxValue = 6)]
        public double Level1Db = -20; // dBV

        [Autobuild(Index = 12, DisplayText = "Level 1 Duration", MinValue = 0, MaxValue = 1)]
        public double Level1Duration = 0.05; // sec

        [Autobuild(Index = 15, DisplayText = "Transition Time T2 (seconds)", MinValue = 0, MaxValue = 1)]
        public double Transition2Time = 0.05; // sec

        /// <summary>
        /// Has no initializer, so it defaults to 0 dBV, the loudest of the three default levels.
        /// </summary>
        [Autobuild(Index = 16, DisplayText = "Level 2 [dBV]", MinValue = -100, MaxValue = 6)]
        public double Level2Db; // dBV

        [Autobuild(Index = 17, DisplayText = "Level 2 Duration", MinValue = 0, MaxValue = 1)]
        public double Level2Duration = 0.05; // sec

        [Autobuild(Index = 20, DisplayText = "Transition Time T3 (seconds)", MinValue = 0, MaxValue = 1)]
        public double Transition3Time = 0.05; // sec

        [Autobuild(Index = 21, DisplayText = "Level 3 [dBV]", MinValue = -100, MaxValue = 6)]
        public double Level3Db = -20; // dBV

        [Autobuild(Index = 22, DisplayText = "Level 3 Duration", MinValue = 0, MaxValue = 1)]
        public double Level3Duration = 0.05; // sec

        [Autobuild(Index = 24, DisplayText = "Transition Time T4 (seconds)", MinValue = 0, MaxValue = 1)]
        public double Transition4Time = 0.05; // sec

        // Graphing
        [Autobuild(Index = 30, DisplayText = "Series Name", MaxLength = 64)]
        public string SeriesName = "";
    }

    public class AmpDynamics : ITestClass
    {
        Settings mSettings;
        SignalBuffers mSignals;
        public AmpDynamics()
        {
            mSettings = new Settings();
        }

        public object GetSettings()
        {
            return mSettings;
        }

        public string GetMenuName()
        {
            return ("Dynamic Power Handling");
        }

        public bool IsQAProvided()
        {
            // This is a RalleTra Provided Test and will be listed in the menu!
            return true;
        }

        public string GetDescription()
        {
            return "Amplitude Dynamics";
        }

        /// <summary>
        /// Reports readiness unconditionally; no hardware or settings check is made here.
        /// </summary>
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
        /// The settings file path depends only on the type name, so each run of Configure reuses
        /// the same file in the temp folder.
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
                    // A file that fails to load is deleted, so the next Configure starts from
                    // defaults instead of failing again.
                    MessageBox.Show($"Load default settings from '{mruFile}' failed with this error: '{ex.Message}'.\nDefault settings will be loaded and used.");
                    // delete the file so it doesn't ever bother us again.
                    File.Delete(mruFile);
                }
            }
            else
                mSettings = new Settings();

            var dlg = new AutobuildUi.DlgObjectEdit(GetType().Name + " Settings", mSettings, "");
            // Settings are persisted only when the dialog returns OK; any other result reports an
            // unsuccessful configuration.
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
            // The analyzer settings file is loaded before the buffer check, so that check sees
            // whatever acquisition settings the file applies.
            if (mSettings.SettingsFileName != "")
                await Analyzer.LoadSettingsFromFile(mSettings.SettingsFileName);

            // Validate that the defined durations fit inside the buffersize at current sample rate
            var totalTime = mSettings.Transition1Time + mSettings.Level1Duration + mSettings.Transition2Time + mSettings.Level2Duration + mSettings.Transition3Time + mSettings.Level3Duration + mSettings.Transition4Time; // in seconds 
            // Doubles the buffer until its duration exceeds the envelope, e.g. the default 7 ×
            // 0.05 = 0.35 s at 48000 Hz does not fit 16384 samples (0.341 s), so the buffer
            // becomes 32768 (0.683 s).
            while (totalTime >= (double)AppState.AppSettings.AcqSettings.BufferSize / AppState.AppSettings.AcqSettings.SampleRate)
            {
                // Once the size has reached the maximum, it cannot grow further, so the run stops
                // with a message and nothing is generated.
                if (AppState.AppSettings.AcqSettings.BufferSize == AppDefaults.MaxBufferSize)
                {
                    MessageBox.Show("Damn! Specified interval: " + Utils.ToPlainString(totalTime, 3) + " seconds is too much for the QA hardware to handle.\nReduce the specified durations. Run Aborted.");
                    return;
                }
                else
                    AppState.AppSettings.AcqSettings.BufferSize = AppState.AppSettings.AcqSettings.BufferSize * 2;
            }

            // Build the sinusoid from the defined max amplitude and frequency
            mSignals = new SignalBuffers();
            mSignals.SineSignal = new double[AppState.AppSettings.AcqSettings.BufferSize];
            mSignals.SineSignalCopy = new double[AppState.AppSettings.AcqSettings.BufferSize];
            // The tone is built at the loudest of the three levels, and the envelope from
            // CurveBuilder then scales it element by element.
            var lmax = Enumerable.Max(new double[] { mSettings.Level1Db, mSettings.Level2Db, mSettings.Level3Db });
            for (int i = 0; i < AppState.AppSettings.AcqSettings.BufferSize; i++)
            {
                // Converts dBV to peak volts: 10^(dB/20) gives RMS and √2 gives the peak, e.g. -20
                // dBV gives 0.1 Vrms, which is about 0.1414 Vp.
                mSignals.SineSignal[i] = Math.Pow(10, lmax / 20) * Math.Sqrt(2) * Math.Sin(2 * Math.PI * mSettings.Frequency * i / AppState.AppSettings.AcqSettings.SampleRate); // required Vpeak
                mSignals.SineSignalCopy[i] = mSignals.SineSignal[i];
            }

            // Build the level envelope
            var x = new CurveBuilder(AppState.AppSettings.AcqSettings.SampleRate);
            x.AddSegment(mSettings.Transition1Time, mSettings.Level1Duration, mSettings.Level1Db);
            x.AddSegment(mSettings.Transition2Time, mSettings.Level2Duration, mSettings.Level2Db);
            x.AddSegment(mSettings.Transition3Time, mSettings.Level3Duration, mSettings.Level3Db);
            x.SetTail(mSettings.Transition4Time);
            // The envelope is rendered to exactly BufferSize samples, so it lines up index for
            // index with the sine arrays it multiplies.
            var voltageLevels = x.RenderCurve(AppState.AppSettings.AcqSettings.BufferSize);

            // apply the level generation
            mSignals.SineSignal = x.MultiplyElements(mSignals.SineSignal, voltageLevels);
            mSignals.SineSignalCopy = x.MultiplyElements(mSignals.SineSignalCopy, voltageLevels);

            // second take the measurement
            await Analyzer.QaGenerateAndAcquire(mSignals.SineSignal, mSignals.SineSignalCopy);

            // Clears the status line once generation and acquisition have been awaited.
            statusUpdateCallback?.Invoke("");
        }

        /// <summary>
        /// Graph Trace and error
        /// </summary>
        public async void Graph()
        {
            // Returns without plotting if no graph is chosen; otherwise mSignals must already hold
            // the tone from Run.
            var graph = DlgGraph.PromptOpenExisting(PlotTypes.LinearVersusLinear);
            if (graph == null)
                return;

            var r = await Analyzer.QaGetTimeData();
            var s1 = toPointPairList(mSignals.SineSignal, 1.0 / AppState.AppSettings.AcqSettings.SampleRate);
            var s2 = toPointPairList(r.Left, 1.0 / AppState.AppSettings.AcqSettings.SampleRate);
            // calc the error vector
            var s3 = new PointPairList();
            // Each error point is the acquired dB level minus the generated dB level at the same
            // time step; s2 needs at least as many points as s1.
            for (int i = 0; i < s1.Count; i++)
            {
                var error = s2[i].Y - s1[i].Y;
                s3.Add(new PointPair(s1[i].X, error));
            }
            // Trace1
            graph.AddY1Trace($"{this.mSettings.SeriesName} Sine[Vp]", s1, Color.Blue, 2, false);
            graph.AddY1Trace($"{this.mSettings.SeriesName} Left", s2, Color.LightBlue, 2, false);

            graph.AddY2Trace("Gain[dB]", s3, Color.Green, 2, false);

            // Set Graph Limits
            graph.Y1Max = 20;
            graph.Y1Min = -100;

            graph.XTitle = "Time (Sec)";
            graph.Y1Title = "Vp";
            graph.Y2Title = "Headroom[dB]";
            graph.Y2Max = 100;
            graph.Y2Min = 0;

            graph.Redraw();
            graph.Show();
        }

        /// <summary>
        /// A decaying peak follower reports level in dB relative to 1 V RMS, assuming a sine.
        /// </summary>
        private PointPairList toPointPairList(double[] data, double xstep)
        {
            var myList = new PointPairList();
            var peak = 0.0;
            for (int i = 0; i < data.Length; i++)
            {
                var x = xstep * i;
                // The held peak shrinks 1% per sample; after 100 samples it is 0.99^100 ≈ 0.366,
                // about -8.7 dB, unless a larger sample refreshes it.
                peak = peak * .99;
                if (data[i] > peak)
                    peak = data[i];
                // A peak of 1.414 Vp gives 0 dB. Until the first positive sample arrives the peak
                // is 0, and Log10 returns negative infinity.
                var t = 20 * Math.Log10(peak / Math.Sqrt(2));
                myList.Add(new PointPair(x, t));
            }
            return myList;
        }
    }
}

/// <summary>
/// Holds the sample arrays for a run; Run fills SineSignal and SineSignalCopy with the same
/// enveloped tone.
/// </summary>
internal class SignalBuffers
{
    public double[] BufferOne;
    public double[] BufferTwo;
    public double[] SineSignal;
    public double[] SineSignalCopy;
}

internal class LevelSegment
{
    public double RampTime;
    public double HoldTime;
    public double LevelDb;
}
