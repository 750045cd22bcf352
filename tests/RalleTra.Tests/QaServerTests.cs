using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutobuildUi;
using QaServers;
using RalleTra.TestPlugins.PlotLib;
using RalleTra.TestPlugins;
using Xunit;
using ZedGraph;
using Q45xSettings = RalleTra.TestPlugins.PwrOutputImpedance_Q45x.Settings;

namespace RalleTra.Tests
{
    /// <summary>
    /// The two plug-ins that drive the QA450 and QA480 boxes, against their stand-ins (stubs/QaServers) on loopback,
    /// taken step by step as TestRunner.RunTestsAsync takes them, below its MessageBoxes
    /// </summary>
    [Collection("MainWindow")]
    public class QaServerTests
    {
        /// <summary>
        /// Shared by every test in the class and started once, in the static constructor, so each
        /// box listens for the whole run.
        /// </summary>
        private static readonly Qa450Server Qa450 = new Qa450Server();
        private static readonly Qa480Server Qa480 = new Qa480Server();
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(120);
        private readonly MainWindowFixture window;

        static QaServerTests()
        {
            Qa450.Start(Qa450Server.Prefix);
            Qa480.Start(Qa480Server.Prefix);
        }

        public QaServerTests(MainWindowFixture window)
        {
            this.window = window;
        }

        private static ITestClass Create(string name)
        {
            // Plug-ins are found by the convention namespace RalleTra.TestPlugins.{name} with a
            // class of the same name. CreateInstance gives null for an unknown name, so a misspelt
            // name shows up only at the first call.
            return (ITestClass)typeof(MainForm).Assembly.CreateInstance("RalleTra.TestPlugins." + name + "." + name);
        }

        private T Await<T>(Func<Task<T>> start)
        {
            // The task starts through window.Ui but is waited on from this thread, for at most
            // Timeout. A fault comes out of Result wrapped in an AggregateException.
            Task<T> task = window.Ui(start);
            Assert.True(task.Wait(Timeout), "timed out");
            return task.Result;
        }

        // Power Amp Output Impedance: checks the QA450's version and connection (and sets its defaults), runs the first
        // pass at 8 ohms and the second at 4 ohms, takes the load off, and plots Zout of the loopback (0 ohms)
        [Fact]
        public void OutputImpedanceSwitchesTheQa450LoadPerPassAndPlotsTheLoopbacksZout()
        {
            // 1000 to 1500 Hz at one point per octave gives exactly the two points 1000 and 1500
            // that the curve is checked against below.
            string settingsFile = Path.GetTempPath() + "PwrOutputImpedance_Q45x.settings";
            Utils.SaveXml(new Q45xSettings { StartFreqHz = 1000, StopFreqHz = 1500, PointsPerOctave = 1 }, settingsFile);
            AcqSettings acq = AppState.AppSettings.AcqSettings;
            // The run changes the generator fields of the live AcqSettings. These four are put
            // back in finally.
            AcqSettings saved = acq.CloneIt();
            ITestClass test = Create("PwrOutputImpedance_Q45x");
            List<int> loads = new List<int>();
            // Made on the UI thread so Tick runs there. Every 100 ms it answers the dialogs the
            // plug-in opens: object editors are accepted, and the window picker asks for a new
            // window.
            System.Windows.Forms.Timer answer = window.Ui(() => new System.Windows.Forms.Timer { Interval = 100 });
            answer.Tick += (s, e) =>
            {
                // The list is copied first because answering a dialog can close it while OpenForms
                // is being walked.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    (f as DlgObjectEdit)?.AcceptChanges();
                    if (f is DlgWindowPicker picker)
                    {
                        picker.CreateNew = true;
                        picker.DialogResult = DialogResult.OK;
                    }
                }
            };
            window.Ui(() => answer.Start());
            try
            {
                // Preset to a non-zero load, so the 0 asserted after IsReady shows that IsReady
                // itself cleared it.
                Qa450.ImpedanceOhms = 4;
                Assert.True(Await(() => test.IsReady()).Successful);
                Assert.Equal(0, Qa450.ImpedanceOhms);

                // the settings dialog is accepted as its OK button does it
                Assert.True(window.Ui(() => test.Configure()).Successful);

                Await(async () =>
                {
                    // Only non-empty status reports record the load at that moment.
                    await test.Run(status => { if (status != "") loads.Add(Qa450.ImpedanceOhms); }, CancellationToken.None);
                    return true;
                });
                // Two reports per pass: the first pass at 8 ohms, the second at 4, then the load
                // is off again.
                Assert.Equal(new[] { 8, 8, 4, 4 }, loads);
                Assert.Equal(0, Qa450.ImpedanceOhms);

                // the plot goes into a new window
                DlgGraph graph = window.Ui(() =>
                {
                    // The forms open before Graph are noted, so the new DlgGraph is told apart
                    // from any graph window already open.
                    List<Form> before = Application.OpenForms.Cast<Form>().ToList();
                    test.Graph();
                    return Application.OpenForms.OfType<DlgGraph>().Single(g => !before.Contains(g));
                });
                CurveItem zOut = window.Ui(() => ((ZedGraphControl)graph.Controls.Find("graph", true)[0]).GraphPane.CurveList.Single());
                Assert.Equal(new[] { 1000.0, 1500.0 }, zOut.Points.Select(p => p.X));
                // The stub is a loopback (0 ohms), so Zout must stay within 0.05 of zero.
                Assert.All(zOut.Points, p => Assert.InRange(p.Y, -0.05, 0.05));
                window.Ui(() => graph.Close());
            }
            finally
            {
                window.Ui(() => answer.Dispose());
                acq.SigGen1Enabled = saved.SigGen1Enabled;
                acq.SigGen1FreqHz = saved.SigGen1FreqHz;
                acq.SigGen1AmpDbv = saved.SigGen1AmpDbv;
                acq.OutputSource = saved.OutputSource;
                File.Delete(settingsFile);
            }
        }

        // Amp THD versus Amplitude (QA480): the QA480 here answers its licence check with not available, and the
        // plug-in stops at its message
        [Fact]
        public void Qa480ThdStopsAtTheLicenceCheckOfTheQa480()
        {
            StringWriter requests = new StringWriter();
            Qa480.Log = requests;
            TestResult ready = Await(() => Create("AmpThdVersusInOutLevel_Qa480").IsReady());

            Assert.Equal("GET /api/info/is_available -> 200", requests.ToString().Trim());
            Assert.False(ready.Successful);
            Assert.Equal(Strings.Get(403), ready.ErrorMessage);
        }

        // both boxes send their version with a decimal point, which reads the same on a machine whose culture
        // writes a decimal comma
        [Fact]
        public void QaVersionsReadTheSameUnderADecimalCommaCulture()
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes a decimal comma, so reading "1.31" with the current culture would
                // give a different value.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(1.31, DeviceClient.GetVersion().Result);
                Assert.Equal(1.05, Qa480Client.GetVersion().Result);
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
