/*
 * Exercises the REST API by sending HTTP requests through the shared client to the server the main
 * window runs, then checking both the JSON answers and the application state they change. xUnit
 * builds a fresh instance per test, so the constructor clones the settings before every test and
 * Dispose restores them after it. Dispose first stops the idle tone and any audition over the API
 * and waits for the controller to go idle. Json asserts a 200 with a JSON content type and reads
 * the answer into a string map, Refused expects a 400, and Until polls a condition every 50 ms up
 * to a deadline. The "MainWindow" collection keeps these tests from running in parallel with other
 * tests that share the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using Xunit;
using ZedGraph;

namespace RalleTra.Tests
{
    /// <summary>
    /// The REST API as the main window starts it (HttpApiServer on localhost:9401), route group by route group,
    /// called over HTTP as a client does
    /// </summary>
    [Collection("MainWindow")]
    public class RestApiTests : IDisposable
    {
        private readonly MainWindowFixture window;
        /// <summary>
        /// Whole settings object as it was before the test; Dispose puts it back as
        /// AppState.AppSettings.
        /// </summary>
        private readonly Settings saved;
        /// <summary>
        /// The acquisition settings are cloned on their own and attached to the saved settings in
        /// Dispose, so the restored object carries the acquisition values from before the test.
        /// </summary>
        private readonly AcqSettings savedAcq;

        public RestApiTests(MainWindowFixture window)
        {
            this.window = window;
            saved = AppState.AppSettings.Clone();
            savedAcq = AppState.AppSettings.AcqSettings.CloneIt();
        }

        public void Dispose()
        {
            // Output is stopped over the API before anything is restored, so no tone or audition
            // keeps the controller out of Idle while the settings change underneath it.
            Send(HttpMethod.Put, "Settings/IdleGen/Off");
            Send(HttpMethod.Post, "AuditionStop");
            Until(() => AcquisitionController.State == ConnectionState.Idle);
            // Restoring touches controls, so it runs on the UI thread, after the controller has
            // reached Idle.
            window.Ui(() =>
            {
                saved.AcqSettings = savedAcq;
                AppState.AppSettings = saved;
                ControlPanelBuilder.LoadSettingsToUi(AppState.AppSettings);
                ResultsPanel.RefreshMeasurementList();
                AcquisitionController.SetMaxInput(savedAcq.MaxInput, true, true);
                AcquisitionController.FinishAcquisition();
            });
        }

        /// <summary>
        /// Every method except GET gets a JSON body, even an empty one; blocking on Result keeps
        /// each test synchronous.
        /// </summary>
        private static HttpResponseMessage Send(HttpMethod method, string path, string body = "")
        {
            HttpRequestMessage request = new HttpRequestMessage(method, MainWindowFixture.Server + path);
            if (method != HttpMethod.Get)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            return MainWindowFixture.Http.SendAsync(request).Result;
        }

        // Sends and reads the JSON answer, which must come as documented
        private static Dictionary<string, string> Json(HttpMethod method, string path, string body = "")
        {
            HttpResponseMessage response = Send(method, path, body);
            // The message carries the path and status, so a failure names the route that answered
            // wrongly.
            Assert.True(response.StatusCode == HttpStatusCode.OK, path + ": " + response.StatusCode + " " + response.ReasonPhrase);
            Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
            // Deserializing into string values means every value in the answer must be a JSON
            // string; a bare number would make the deserializer throw.
            return JsonSerializer.Deserialize<Dictionary<string, string>>(response.Content.ReadAsStringAsync().Result);
        }

        private static void Refused(HttpMethod method, string path)
        {
            Assert.Equal(HttpStatusCode.BadRequest, Send(method, path).StatusCode);
        }

        private static double Left(string path)
        {
            return Convert.ToDouble(Json(HttpMethod.Get, path)["Left"]);
        }

        /// <summary>
        /// The base64 text holds raw doubles in machine byte order, 8 bytes each; for example 32768
        /// bytes give 4096 values.
        /// </summary>
        private static double[] Doubles(string base64)
        {
            byte[] bytes = Convert.FromBase64String(base64);
            double[] data = new double[bytes.Length / 8];
            Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
            return data;
        }

        /// <summary>
        /// The condition is checked before each sleep, so one already true returns at once; one
        /// still false after the deadline (10 s by default) fails the test.
        /// </summary>
        private static void Until(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        // Gen1 at 1 kHz 0 dBV, 32k buffer, as the API documentation's own example
        private static void SetUpOneKilohertz()
        {
            // Default comes first, so settings left by an earlier test do not change the
            // measurements that follow.
            Json(HttpMethod.Put, "Settings/Default");
            Json(HttpMethod.Put, "Settings/AudioGen/Gen1/On/1000/0");
            Json(HttpMethod.Put, "Settings/BufferSize/32768");
            Json(HttpMethod.Put, "Settings/OutputSource/Sine");
        }

        [Fact]
        public void HelpPageLinksEveryRouteAndOptionsAnswersThePreflight()
        {
            // The empty path is the server root, which answers with the HTML help page instead of
            // JSON.
            HttpResponseMessage help = Send(HttpMethod.Get, "");
            Assert.Equal("text/html", help.Content.Headers.ContentType.MediaType);
            string page = help.Content.ReadAsStringAsync().Result;
            Assert.Contains("<a href = \"/AcquisitionBusy\">AcquisitionBusy</a>", page);
            Assert.Contains("<a href = \"/Settings/AudioGen/{Generator}/{OnOff}/{Frequency}/{Amplitude}\">", page);
            // Splitting on "<tr>" gives one piece more than there are rows; subtracting two also
            // leaves out one row that is not a route, so 27 counts the route rows.
            Assert.Equal(27, page.Split(new[] { "<tr>" }, StringSplitOptions.None).Length - 2);

            // OPTIONS is answered as a CORS preflight: 204 with a wildcard origin.
            HttpResponseMessage options = Send(HttpMethod.Options, "Acquisition");
            Assert.Equal(HttpStatusCode.NoContent, options.StatusCode);
            Assert.Equal("*", options.Headers.GetValues("Access-Control-Allow-Origin").Single());
        }

        [Fact]
        public void StatusGivesTheVersionAndTheRemoteFieldShowsTheServerOrItsFailedStart()
        {
            Dictionary<string, string> version = Json(HttpMethod.Get, "Status/Version");
            // Value is compared only with the assembly's major version, within 0.1.
            Assert.Equal(typeof(HttpApiServer).Assembly.GetName().Version.Major, Convert.ToDouble(version["Value"]), 0.1);
            Assert.Equal(AppState.CurrentResult.Cookie.ToString(), version["SessionId"]);
            System.Windows.Forms.ToolStripItem remote = window.Ui(() => window.Form.StatusBar.Items[(int)StatusStripEnum.Remote]);
            Assert.StartsWith("REST ", window.Ui(() => remote.Text));

            // a second server cannot listen on the same port: the field says so, its tooltip says what to do
            Tuple<string, Color, string> before = window.Ui(() => Tuple.Create(remote.Text, remote.BackColor, remote.ToolTipText));
            try
            {
                // A second server on the same port fails to start; the field shows the failure and
                // the port-reservation text, while the first server still answers the request
                // below.
                new HttpApiServer().StartServer(9401);
                Until(() => window.Ui(() => remote.ToolTipText) == ApiDocumentation.PortReservationDoc);
                Assert.StartsWith("REST port 9401", window.Ui(() => remote.Text));
                Json(HttpMethod.Get, "Status/Version");
            }
            finally
            {
                // Text, colour and tooltip go back as they were, so later tests see the field as
                // the real server set it.
                window.Ui(() => StatusBarUi.SetStatusItem(StatusStripEnum.Remote, before.Item1, before.Item2, before.Item3));
            }
        }

        [Fact]
        public void SettingsRoutesResetLoadAndSetTheBufferTheInputRangeAndTheGraph()
        {
            Json(HttpMethod.Put, "Settings/BufferSize/8192");
            Json(HttpMethod.Put, "Settings/Default");
            // 8192 is set first, so the equality proves Default actually reset the buffer size.
            Assert.Equal(new AcqSettings().BufferSize, AppState.AppSettings.AcqSettings.BufferSize);

            Json(HttpMethod.Put, "Settings/BufferSize/16384");
            Assert.Equal(16384, AppState.AppSettings.AcqSettings.BufferSize);
            // A size the route does not accept gives 400.
            Refused(HttpMethod.Put, "Settings/BufferSize/3000");

            // The space in the name reaches the route as %20 after escaping, so loading only works
            // if the route unescapes it.
            string file = Path.Combine(AppDefaults.AppDataFolder, "i13 settings.xml");
            Assert.True(AcquisitionController.SaveSettings(file));
            Json(HttpMethod.Put, "Settings/BufferSize/4096");
            Json(HttpMethod.Put, "Settings/LoadFromFile/" + Uri.EscapeDataString("i13 settings.xml"));
            // The save captured 16384; loading the file undoes the 4096 set in between.
            Assert.Equal(16384, AppState.AppSettings.AcqSettings.BufferSize);
            Refused(HttpMethod.Put, "Settings/LoadFromFile/nothere.xml");
            File.Delete(file);

            // a range the unit has is set on the unit and its button; one it lacks is refused and changes nothing
            Json(HttpMethod.Put, "Settings/Input/Max/6");
            Assert.Equal(6, AppState.AppSettings.AcqSettings.MaxInput);
            // The unit lacks a 26 range, so it is refused and the 6 set before stays.
            Refused(HttpMethod.Put, "Settings/Input/Max/26");
            Assert.Equal(6, AppState.AppSettings.AcqSettings.MaxInput);

            Json(HttpMethod.Put, "Graph/YAxis/-100/10");
            Json(HttpMethod.Put, "Graph/XAxis/100/10000");
            // The graph control is a private field of GraphView, read by reflection to see the
            // axis scales the routes set.
            GraphPane pane = ((ZedGraphControl)typeof(GraphView).GetField("m_PlotGraph", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window.Form.GraphDisplay)).GraphPane;
            Assert.Equal(new[] { -100.0, 10, 100, 10000 }, window.Ui(() => new[] { pane.YAxis.Scale.Min, pane.YAxis.Scale.Max, pane.XAxis.Scale.Min, pane.XAxis.Scale.Max }));
        }

        [Fact]
        public void GeneratorRoutesSetTheOutputsFromValidValuesOnly()
        {
            Json(HttpMethod.Put, "Settings/AudioGen/Gen1/On/1000/-3");
            Json(HttpMethod.Put, "Settings/AudioGen/Gen2/Off/2000/-20");
            // An invalid amplitude is refused, and the assertion below shows Gen1 keeps the -3 dBV
            // set before it.
            Refused(HttpMethod.Put, "Settings/AudioGen/Gen1/On/500/50");
            AcqSettings acq = AppState.AppSettings.AcqSettings;
            Assert.Equal(new object[] { true, 1000.0, -3.0, false, 2000.0, -20.0 },
                new object[] { acq.SigGen1Enabled, acq.SigGen1FreqHz, acq.SigGen1AmpDbv, acq.SigGen2Enabled, acq.SigGen2FreqHz, acq.SigGen2AmpDbv });

            Json(HttpMethod.Put, "Settings/NoiseGen/-10");
            // As the assertion shows, the five parts set the chirp amplitude, the window length,
            // the smoothing denominator and the right-channel reference.
            Json(HttpMethod.Put, "Settings/ExpoChirpGen/-20/0.005/24/true");
            Json(HttpMethod.Put, "Settings/OutputSource/WhiteNoise");
            Assert.Equal(new object[] { -10.0, -20.0, 0.005, 24, true, OutputSources.WhiteNoise },
                new object[] { acq.SigGenWhiteNoiseAmpDbv, acq.SigGenExpoChirpAmpDbv, acq.FrWindowSec, AppState.AppSettings.FrSmoothingOctavesDenominator, AppState.AppSettings.FrUseRightChannelAsReference, acq.OutputSource });
            Refused(HttpMethod.Put, "Settings/OutputSource/Nothing");
            Assert.Equal(OutputSources.WhiteNoise, AppState.AppSettings.AcqSettings.OutputSource);
        }

        [Fact]
        public void IdleGenSetsTheIdleToneWhichAnAcquisitionInterruptsAndResumes()
        {
            SetUpOneKilohertz();
            Json(HttpMethod.Put, "Settings/IdleGen/On");
            // Sending On twice checks it is not a toggle: the button is still on after the second
            // request.
            Json(HttpMethod.Put, "Settings/IdleGen/On");
            Assert.True(ControlPanelBuilder.IsButtonOn(ButtonId.OctaveResolutionProgress));
            Until(() => AcquisitionController.State == ConnectionState.Generating);

            // The blocking acquisition interrupts the idle tone, measures the 0 dBV tone, and the
            // controller goes back to Generating afterwards.
            Json(HttpMethod.Post, "Acquisition");
            Assert.Equal(0, Left("RmsDbv/20/20000"), 0.2);
            Until(() => AcquisitionController.State == ConnectionState.Generating);

            Json(HttpMethod.Put, "Settings/IdleGen/Off");
            Assert.False(ControlPanelBuilder.IsButtonOn(ButtonId.OctaveResolutionProgress));
            Until(() => AcquisitionController.State == ConnectionState.Idle);
        }

        [Fact]
        public void AnAcquisitionGivesTheResultsAndDataOfOneKilohertzAtZeroDbv()
        {
            SetUpOneKilohertz();
            // A blocking acquisition answers only once done, with the session of the new result.
            string session = Json(HttpMethod.Post, "Acquisition")["SessionId"];
            Assert.Equal(AppState.CurrentResult.Cookie.ToString(), session);

            Dictionary<string, string> rms = Json(HttpMethod.Get, "RmsDbv/20/20000");
            Assert.Equal(session, rms["SessionId"]);
            Assert.Equal(0, Convert.ToDouble(rms["Left"]), 0.2);
            Assert.Equal(0, Convert.ToDouble(rms["Right"]), 0.2);
            Assert.Equal(0, Left("PeakDbv/20/20000"), 0.2);
            Assert.Equal(1000, Left("PeakHz/20/20000"), 2.0);
            double thd = Left("ThdDb/1000/20000");
            double thdn = Left("ThdnDb/1000/20/20000");
            Assert.True(thd < -80 && thdn < -60 && thd < thdn, thd + " " + thdn);
            Assert.True(Left("SnrDb/1000/20/20000") > 60);
            // the percent routes say the same in percent
            Assert.Equal(100 * Math.Pow(10, thd / 20), Left("ThdPct/1000/20000"), 1e-9);
            Assert.Equal(100 * Math.Pow(10, thdn / 20), Left("ThdnPct/1000/20/20000"), 1e-9);

            Dictionary<string, string> spectrum = Json(HttpMethod.Get, "Data/Frequency/Input");
            double dx = Convert.ToDouble(spectrum["Dx"]);
            // Bin width is the 48 kHz sample rate over the 32768 buffer, about 1.4648 Hz.
            Assert.Equal(48000.0 / 32768, dx, 1e-9);
            double[] left = Doubles(spectrum["Left"]);
            Assert.Equal(AppState.CurrentResult.SpectrumLeft.Length, left.Length);
            // The spectrum is linear, so a 0 dBV tone peaks near 1.0.
            Assert.Equal(1.0, left.Max(), 0.02);
            // The peak lands near bin 683, and 683 × 1.4648 ≈ 1000.5 Hz.
            Assert.Equal(1000, Array.IndexOf(left, left.Max()) * dx, 2.0);

            Dictionary<string, string> time = Json(HttpMethod.Get, "Data/Time/Input");
            Assert.Equal(1.0 / 48000, Convert.ToDouble(time["Dx"]), 1e-12);
            double[] right = Doubles(time["Right"]);
            Assert.Equal(AppState.CurrentResult.ResultRight.Length, right.Length);
            // A sine at 0 dBV (1 V rms) peaks at √2 ≈ 1.414 in the time data.
            Assert.Equal(Math.Sqrt(2), right.Max(), 0.03);
        }

        [Fact]
        public void AcquisitionPlaysTheBuffersOfItsBodyAndABadBodyLeavesTheNextOneWorking()
        {
            SetUpOneKilohertz();
            // -6 dBV is 10^(-6/20) ≈ 0.501 V rms, about 0.709 peak, at 3 kHz over the same 32768
            // samples as the buffer.
            double[] tone = Enumerable.Range(0, 32768).Select(i => Math.Pow(10, -6 / 20.0) * Math.Sqrt(2) * Math.Sin(2 * Math.PI * 3000 * i / 48000)).ToArray();
            byte[] bytes = new byte[tone.Length * 8];
            Buffer.BlockCopy(tone, 0, bytes, 0, bytes.Length);
            string b64 = Convert.ToBase64String(bytes);
            // Buffers named First and Second in the body are played in place of the generator, so
            // the 3 kHz tone is measured rather than the 1 kHz one.
            Json(HttpMethod.Post, "Acquisition", "{\"First\":\"" + b64 + "\",\"Second\":\"" + b64 + "\"}");
            Assert.Equal(3000, Left("PeakHz/20/20000"), 2.0);
            Assert.Equal(-6, Left("PeakDbv/20/20000"), 0.3);

            // an error message over several lines comes back on the status line, in one
            HttpResponseMessage bad = Send(HttpMethod.Post, "Acquisition", "{}");
            Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
            Assert.Contains("Value cannot be null", bad.ReasonPhrase);
            // After the failed request a plain acquisition works again and measures the 1 kHz
            // generator.
            Json(HttpMethod.Post, "Acquisition");
            Assert.Equal(1000, Left("PeakHz/20/20000"), 2.0);
        }

        [Fact]
        public void AcquisitionAsyncReturnsAtOnceBusyTellsWhenItIsDoneAndASecondStartIsRefused()
        {
            SetUpOneKilohertz();
            // 131072 samples at 48 kHz last about 2.7 s, long enough for the busy flag to be seen
            // set.
            Json(HttpMethod.Put, "Settings/BufferSize/131072");
            string before = Json(HttpMethod.Get, "AcquisitionBusy")["SessionId"];
            Assert.Equal("false", Json(HttpMethod.Get, "AcquisitionBusy")["Value"]);

            Json(HttpMethod.Post, "AcquisitionAsync");
            Assert.Equal("true", Json(HttpMethod.Get, "AcquisitionBusy")["Value"]);
            Until(() => Json(HttpMethod.Get, "AcquisitionBusy")["Value"] == "false", 30);
            // A finished asynchronous acquisition leaves a new result with a different session.
            Assert.NotEqual(before, Json(HttpMethod.Get, "AcquisitionBusy")["SessionId"]);

            // while one blocking acquisition runs, another is refused, and the refusal stays with its own request
            Task<HttpResponseMessage> first = Task.Run(() => Send(HttpMethod.Post, "Acquisition"));
            Until(() => Json(HttpMethod.Get, "AcquisitionBusy")["Value"] == "true");
            // The second start gets its own 400, while the first request still ends with 200.
            Refused(HttpMethod.Post, "Acquisition");
            Assert.Equal(HttpStatusCode.OK, first.Result.StatusCode);
        }

        [Fact]
        public void AuditionPlaysAFileFromTheDataFolderAtItsVolumeUntilStopped()
        {
            string file = Path.Combine(AppDefaults.AppDataFolder, "i13.wav");
            using (WaveFileWriter writer = new WaveFileWriter(file, new WaveFormat(48000, 16, 2)))
            {
                for (int i = 0; i < 2 * 48000; i++)
                {
                    writer.WriteSample((float)(0.5 * Math.Sin(2 * Math.PI * 1000 * i / 48000)));
                }
            }
            // A file missing from the data folder is refused before playback starts.
            Refused(HttpMethod.Post, "AuditionStart/-2/nothere.wav/0.5/true");
            Json(HttpMethod.Post, "AuditionStart/-2/i13.wav/0.5/true");
            Until(() => AcquisitionController.State == ConnectionState.Generating);
            // Playback keeps its data in a private static field, read by reflection to see the
            // volume the route set.
            FieldInfo playing = typeof(Playback).GetField("playbackData", BindingFlags.NonPublic | BindingFlags.Static);
            Json(HttpMethod.Put, "AuditionVolume/0.25");
            Assert.Equal(0.25, ((PlaybackData)playing.GetValue(null)).Volume);
            Thread.Sleep(500);
            // Half a second later the file is still playing; only AuditionStop ends it.
            Assert.Equal(ConnectionState.Generating, AcquisitionController.State);

            Json(HttpMethod.Post, "AuditionStop");
            Until(() => AcquisitionController.State == ConnectionState.Idle);
            File.Delete(file);
        }
    }
}
