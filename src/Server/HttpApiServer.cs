/*
 * Exposes the application as a small REST service on localhost. A background listener thread
 * accepts each HTTP request and queues it on the thread pool, where a fresh HttpApiServer instance
 * handles it. That instance matches the URL path and verb against methods marked with
 * ApiRouteAttribute, turns the remaining path segments into arguments and calls the method by
 * reflection. The result goes back as a PNG or as formatted text. Per-request state (the body text
 * and the error message) lives in instance fields. The acquisition gate and the last-access time
 * are static and shared by all requests.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.Json;
using RalleTra;

#pragma warning disable CA1822
/// <summary>
/// Route handlers report problems through ReturnError or ReturnWarning rather than by throwing.
/// HandleRequest reads errorMessage after the handler returns and turns any non-empty message into
/// a 400 status.
/// </summary>
internal class HttpApiServer
{
    /// <summary>
    /// Static and shared by every per-request instance, with a count of one. The acquisition routes
    /// use it so that only one of them runs its body at a time.
    /// </summary>
    static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1);
    /// <summary>
    /// Filled by HandleRequest from the request stream just before the handler is invoked.
    /// RunAcquisition decodes it as its optional output data.
    /// </summary>
    private string bodyString = "";

    /// <summary>
    /// Holds the last time the API was called
    /// </summary>
    public static DateTime apiLastAccess = DateTime.MinValue;

    // This stores an error message that is returned back to the REST client
    private string errorMessage = "";

    /// <summary>
    /// Marks a public method as a route. Route is compared exactly, including case, with the joined
    /// URL segments after the trailing slash is removed, and HttpMethod is compared with the
    /// request verb. RouteTemplate and Description only feed the help page.
    /// </summary>
    private class ApiRouteAttribute : Attribute
    {
        public string HttpMethod;
        public string Route;
        public string RouteTemplate;
        public string Description;

        public ApiRouteAttribute(string httpMethod, string route, string routeTemplate, string description)
        {
            this.HttpMethod = httpMethod;
            this.Route = route;
            this.RouteTemplate = routeTemplate;
            this.Description = description;
        }
    }

    public HttpApiServer()
    {

    }

    /// <summary>
    /// Returns at once. The listener runs on its own thread, so a failure to bind is reported there
    /// through the log and status bar, not to the caller.
    /// </summary>
    public void StartServer(int port)
    {
        new Thread(() => Listen(port)).Start();
    }

    /// <summary>
    /// Runs until an exception leaves the loop. GetContext blocks until a request arrives, and each
    /// context is handed to a new HttpApiServer on the thread pool. Per-request fields are
    /// therefore never shared, and a slow handler does not hold up later requests.
    /// </summary>
    private void Listen(int port)
    {
        try
        {
            // A background thread does not keep the process alive when the main window closes.
            Thread.CurrentThread.IsBackground = true;
            HttpListener listener = new HttpListener();
            HttpListenerPrefixCollection prefixes = listener.Prefixes;

            string prefix = "http://localhost:" + port + "/";

            prefixes.Add(prefix);

            listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
            Log2.WriteLineAt(LogLevel.Debug, "Starting API Server on port=" + port.ToString(), ConsoleColor.White);

            listener.Start();
            StatusBarUi.SetRemoteState("REST " + prefix);
            while (true)
            {
                // The server is single-threaded up to this point, and a new instance per request
                // keeps bodyString and errorMessage private to that request.
                ThreadPool.QueueUserWorkItem(new HttpApiServer().HandleRequest, listener.GetContext());
            }
        }
        catch (Exception ex)
        {
            Log2.WriteLineAt(LogLevel.Error, "API Server exiting. Exception=" + ex.Message + Environment.NewLine + "Inner=", ConsoleColor.Red);
            // The status bar is updated only once the main window has a handle, since it is owned
            // by that window.
            if (AppState.MainWindow.IsHandleCreated)
            {
                StatusBarUi.SetStatusItem(StatusStripEnum.Remote, "REST port " + port + ": " + ex.Message, AppDefaults.WarningColor, ApiDocumentation.PortReservationDoc);
            }
        }
    }

    /// <summary>
    /// Entry point for one queued request. It either answers a preflight-style verb with headers
    /// only, serves the help page for a bare root path, or dispatches to a route method. In every
    /// case the finally block closes the response, and a one-line summary with status and elapsed
    /// milliseconds is logged afterwards.
    /// </summary>
    private void HandleRequest(object state)
    {
        HttpListenerContext context = (HttpListenerContext)state;
        DateTime start = DateTime.Now;

        // Written from pool threads without locking; it records only the start time of the most
        // recent request.
        apiLastAccess = DateTime.Now;
        // Not strictly needed on a fresh instance, but it makes sure an empty message means no
        // handler reported a problem in this request.
        errorMessage = "";
        Log2.WriteLineAt(LogLevel.Debug, Strings.Get(14388), ConsoleColor.White);
        Log2.WriteLineAt(LogLevel.Debug, string.Format(Strings.Get(65321), start.Hour, start.Minute, start.Second, start.Millisecond), ConsoleColor.White);

        try
        {
            StatusBarUi.SetRemoteState(string.Format("REST {0:HH:mm:ss}", apiLastAccess));
            string httpMethod = context.Request.HttpMethod;
            Log2.WriteLineAt(LogLevel.Debug, string.Format(Strings.Get(65487), httpMethod, context.Request.Url.ToString()), ConsoleColor.White);

            // This verb gets a fixed set of headers and an empty 204 answer; no route is looked up
            // and no body is read.
            if (context.Request.HttpMethod == Strings.Get(65535))
            {
                context.Response.AddHeader(Strings.Get(65511), Strings.Get(65412));
                context.Response.AddHeader(Strings.Get(65443), Strings.Get(64576));
                context.Response.AddHeader(Strings.Get(64631), Strings.Get(64622));
                context.Response.AddHeader(Strings.Get(64532), Strings.Get(64520));
                // A zero length with chunking off sends the 204 with no body at all.
                context.Response.ContentLength64 = 0;
                context.Response.StatusCode = 204;
                context.Response.SendChunked = false;
                context.Response.StatusDescription = Strings.Get(64522);
            }
            else if (context.Request.Url.Segments.Length < 2)
            {
                string help = RestApiHelp();
                byte[] helpBytes = Encoding.UTF8.GetBytes(help);
                context.Response.ContentType = Strings.Get(64573);
                context.Response.ContentLength64 = helpBytes.Length;
                context.Response.OutputStream.Write(helpBytes, 0, helpBytes.Length);
            }
            else
            {
                // Segments keep their trailing slash. Example: "/Settings/AudioGen/Gen1/On/1000/0"
                // gives "/", "Settings/", "AudioGen/", "Gen1/", "On/", "1000/", "0".
                string[] segments = context.Request.Url.Segments;
                string route = "";
                MethodInfo method = null;
                int argStart = 0;

                // Tries the longest prefix first and shortens it one segment at a time, so the
                // most specific route wins. For the example above, i=6 down to i=3 find nothing,
                // and i=2 joins "Settings/AudioGen/", trims it to "Settings/AudioGen" and matches
                // the PUT handler, giving argStart=3.
                for (int i = segments.Length - 1; i >= 1; i--)
                {
                    route = string.Join("", segments, 1, i);
                    // Last is safe here because i is at least 1, and a segment after the first is
                    // never empty.
                    if (route.Last() == '/')
                    {
                        route = route.Substring(0, route.Length - 1);
                    }

                    try
                    {
                        // Both filters must hold, but they are checked against any attribute on
                        // the method, not necessarily the same one. First throws when nothing
                        // matches, which the catch below turns into "try a shorter prefix".
                        method = GetType().GetMethods()
                            .Where(m => m.GetCustomAttributes(true).Any(a => a is ApiRouteAttribute && ((ApiRouteAttribute)a).Route == route))
                            .Where(m => m.GetCustomAttributes(true).Any(a => a is ApiRouteAttribute && ((ApiRouteAttribute)a).HttpMethod == httpMethod))
                            .First();
                        argStart = i + 1;
                        break;
                    }
                    catch
                    {
                        // If no prefix matches, method stays null and argStart stays 0. The call
                        // further down then throws, and the outer catch answers with status 400.
                        method = null;
                    }
                }

                // Each leftover segment has a fixed string removed and is then URL-unescaped. For
                // the example, the arguments become "Gen1", "On", "1000", "0".
                string[] routeArguments = segments.Skip(argStart).Select(s => Uri.UnescapeDataString(s.Replace(Strings.Get(64644), ""))).ToArray();

                object[] args = null;
                // With no arguments, args stays null, which Invoke accepts for a parameterless
                // method.
                if (routeArguments.Length != 0)
                {
                    // Arguments are bound by position to the method's parameters with
                    // Convert.ChangeType, which parses numbers and booleans using the current
                    // culture. If there are fewer segments than parameters, the indexer throws and
                    // the request ends in the catch with 400. Extra segments are ignored.
                    args = method.GetParameters().Select((p, index) => Convert.ChangeType(routeArguments[index], p.ParameterType)).ToArray();
                }

                // Read before the handler runs so the handler can use bodyString, for example to
                // receive acquisition data.
                bodyString = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Exceptions thrown inside the handler reach the catch wrapped in a
                // TargetInvocationException, which is why that catch looks at InnerException.
                object result = method.Invoke(this, args);
                context.Response.AddHeader(Strings.Get(64532), Strings.Get(64520));

                // Async handlers return a Task; a named property is read from it by reflection so
                // the value underneath is formatted, rather than the task object.
                if (result is Task)
                {
                    result = result.GetType().GetProperty(Strings.Get(64551)).GetValue(result);
                }

                // Any message set by ReturnError or ReturnWarning turns the reply into a 400. The
                // handler's result is still written as the body below.
                if (errorMessage != "")
                {
                    context.Response.StatusCode = 400;
                    context.Response.StatusDescription = errorMessage;
                }

                if (result is Bitmap)
                {
                    // PNG is encoded into memory first so that ContentLength64 is known before any
                    // bytes are sent.
                    MemoryStream ms = new MemoryStream();
                    (result as Bitmap).Save(ms, ImageFormat.Png);
                    context.Response.ContentType = Strings.Get(64558);
                    context.Response.ContentLength64 = ms.Length;
                    // GetBuffer can be longer than the data written, so only ms.Length bytes are
                    // sent.
                    context.Response.OutputStream.Write(ms.GetBuffer(), 0, (int)ms.Length);
                }
                else
                {
                    context.Response.ContentType = Strings.Get(64720);
                    // Every result type other than a bitmap is turned into text by the result
                    // formatter. Only a truncated copy is logged, so large data arrays do not
                    // flood the log.
                    string body = ResultFormatter.DescribeResult(result);
                    Log2.WriteLineAt(LogLevel.Debug, Strings.Get(64705) + TruncatedBodyString(body), ConsoleColor.White);
                    byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentLength64 = bodyBytes.Length;
                    context.Response.OutputStream.Write(bodyBytes, 0, bodyBytes.Length);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, whether a missing route, a bad argument conversion or an exception in a
            // handler, becomes a 400.
            context.Response.StatusCode = 400;
            if (ex.InnerException != null)
            {
                // The inner message is appended to the description with CR and LF replaced by
                // spaces, because the status description travels in the HTTP status line, which
                // cannot contain line breaks.
                context.Response.StatusDescription = context.Response.StatusDescription + Strings.Get(64714) + (ex.InnerException.Message ?? "").Replace('\r', ' ').Replace('\n', ' ') + Strings.Get(14446);
            }
            Log2.WriteLineAt(LogLevel.Debug, context.Response.StatusDescription, ConsoleColor.Red);
        }
        finally
        {
            // Runs on success and failure alike, so the client always receives a complete response
            // and the connection is released.
            context.Response.OutputStream.Close();
            context.Response.Close();
        }

        // Reads the status after the response is closed, so it reflects whatever the try or catch
        // set; 200 and 204 are logged white, and anything else red.
        string summary = string.Format(Strings.Get(64761), context.Response.StatusCode, DateTime.Now.Subtract(start).TotalMilliseconds);
        Log2.WriteLineAt(LogLevel.Debug, summary, context.Response.StatusCode == 200 || context.Response.StatusCode == 204 ? ConsoleColor.White : ConsoleColor.Red);
    }

    /// <summary>
    /// Builds the HTML help page from the route attributes themselves, so every attributed method
    /// appears without a separate list to maintain. Rows follow the order returned by reflection.
    /// </summary>
    private string RestApiHelp()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("<body><font face='Calibri'>" + "\r\n" +
            "<h1>RalleTra Rest API<h1>" + "\r\n" +
            "<p> The RalleTra has a built-in REST interface. HTTP commands in GET, PUT and POST are dispatched to the RalleTra interface instead of a Web server. This help panel below gives you an idea of what commands are available. You can learn the basics via \"Help/Connecting to the UI\". For more info on the protocol, see <a href = \"https://en.wikipedia.org/wiki/REST\">Wikipedia</a></p>" + "\r\n" +
            "<p><b>PUT</b> commands are used to set acquisition settings and to issue other commands that are immediately completed and don't return any kind of data." + "\r\n" +
            "<p><b>POST</b> commands can also set settings, load WAV, etc. But in addition to that, POST also initiates an acquisition. When you POST to /Acquisition, the RalleTra interface will not return until the acquisition is completed. That means POST operations can take a while to return. If that's not what you want, use POST /AcquisitionAsync. That will return immediately, and allow you to use the GET AcquisitionBusy to determine if an acquisition is in progress or not." + "\r\n" +
            "<p><b>GET</b> commands are used to return the values of the last acquisition. Note that GET is lightweight and will not initiate an acquisition. If you issue GET before an acquisition has been completed, you will receive undefined commands. So it's recommended that you use POST Acquisition or POST AcquisitionAsync prior to making GET data requests." + "\r\n" +
            "<table id =\"QaApi\"  border='5' cellspacing='5' cellpadding='5'  style=\"padding:5px; width:100%; align:left\" >" + "\r\n" +
            "<thead>" + "\r\n" +
            "<tr>" + "\r\n" +
            "   <th bgcolor = \"gray\">Verb</th>" + "\r\n" +
            "   <th bgcolor = \"gray\">Command</th>" + "\r\n" +
            "   <th bgcolor = \"gray\">Comments</th>" + "\r\n" +
            "</tr>" + "\r\n" +
            "</thead>" + "\r\n" +
            "<tbody>");

        // Picks every public method carrying ApiRouteAttribute. The row below reads only the first
        // such attribute on each method.
        List<MethodInfo> methodList = GetType().GetMethods().Where(m => m.GetCustomAttributes(true).Any(a => a is ApiRouteAttribute)).ToList();
        for (int iMethods = 0; iMethods < methodList.Count; iMethods++)
        {
            ApiRouteAttribute apiAttr = ((ApiRouteAttribute)(methodList[iMethods].GetCustomAttributes(typeof(ApiRouteAttribute), true)[0]));

            // The link target is "/" + Route + RouteTemplate. Example: "Settings/NoiseGen" with
            // "/{Amplitude}" gives "/Settings/NoiseGen/{Amplitude}", and the Description's HTML is
            // inserted as it stands.
            sb.AppendLine(String.Format(

            @"<tr>
                <td>{0}</td>
                <td><a href = ""/{1}{2}"">{1}{2}</a></td>
                <td>{3}</td>
                </tr>", apiAttr.HttpMethod, apiAttr.Route, apiAttr.RouteTemplate, apiAttr.Description
            ));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Keeps debug log lines short. Example: a 250-character body is logged as its first 200
    /// characters followed by " ..."; a body of 200 characters or fewer is logged as it is.
    /// </summary>
    private string TruncatedBodyString(string str)
    {
        if (str.Length > 200)
        {
            return str.Substring(0, 200) + " ...";
        }
        else
        {
            return str;
        }
    }

    /// <summary>
    /// Logs the message and stores it for HandleRequest, which sends it back as a 400 status
    /// description. A later call in the same request overwrites an earlier message, so only the
    /// last one reaches the client.
    /// </summary>
    private void ReturnError (string msg)
    {
        Log2.WriteLineAt(LogLevel.Error, msg, ConsoleColor.Red);
        errorMessage = msg;
    }

    /// <summary>
    /// Behaves exactly like ReturnError, including the Error log level and the resulting 400
    /// status.
    /// </summary>
    private void ReturnWarning(string msg)
    {
        Log2.WriteLineAt(LogLevel.Error, msg, ConsoleColor.Red);
        errorMessage = msg;
    }

    [ApiRoute("GET", "Status/Version", "", "Returns the version of the software.<H3>Arguments</H3>None. <H3>Example</H3><code>HTTP GET /Status/Version</code>")]
    public LevelResult GetVersion()
    {
        LevelResult x = new LevelResult();
        x.Index = AppState.CurrentResult.Cookie;
        // Parsing uses the invariant culture, so the '.' produced by Version.ToString is read
        // correctly whatever the machine's locale.
        x.Level = Convert.ToDouble(typeof(HttpApiServer).Assembly.GetName().Version.ToString(2), System.Globalization.CultureInfo.InvariantCulture);
        return x;
    }

    [ApiRoute("PUT", "Settings/Default", "", "Initializes the settings used for future acquisitions to the default state. This function is very lightweight and can be called at the beginning of each measurement to ensure you are starting from a known point.<H3>Arguments</H3>None. <H3>Example</H3><code>HTTP PUT /Settings/Default</code>")]
    public CounterResult ResetSettings()
    {
        // The reset is carried out on the UI thread because this handler runs on a thread-pool
        // thread.
        AcquisitionController.ResetSettingsOnUiThread();

        Log2.WriteLineAt(LogLevel.Info, "=== Session RESET  ===", ConsoleColor.Green);

        Log2.WriteLineAt(LogLevel.Info, "=== Session RESET  ===", ConsoleColor.Green);

        Log2.WriteLineAt(LogLevel.Info, "=== Session RESET  ===", ConsoleColor.Green);

        // Like most PUT routes, this returns the cookie of the current result so the client can
        // tell which acquisition the state belongs to.
        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };
    }

    [ApiRoute("PUT", "Settings/LoadFromFile", "/{0}", "Loads settings from a specified URL-encoded file name.<H3>Arguments</H3>None. <H3>fileName</H3><code>HTTP PUT /Settings/LoadFromFile/myfile")]
    public CounterResult LoadSettingsFromFile(string filename)
    {
        // The name is resolved relative to the application data folder, after URL unescaping in
        // HandleRequest.
        string totalFilename = Path.Combine(AppDefaults.AppDataFolder, filename);

        // File.Exists is checked first and short-circuits. The load runs on the UI thread and
        // reports success as a bool, and a false result leads to the same "not found" message as a
        // missing file.
        if (!File.Exists(totalFilename) || !AppState.MainWindow.InvokeIfRequired(form => AcquisitionController.LoadSettings(totalFilename)))
        {
            ReturnError("File '" + totalFilename + "' not found");
        }
        else
        {
            // Onto the device and the panel, as File > Load Settings does
            AppState.MainWindow.InvokeIfRequired(form =>
            {
                // Applied only after a successful load, so the device input range, sample rate and
                // control panel pick up the newly loaded settings.
                AcquisitionController.SetMaxInput(AppState.AppSettings.AcqSettings.MaxInput, true, true);
                AcquisitionController.ChangeSampleRate(AppState.AppSettings.AcqSettings.SampleRate);
                ControlPanelBuilder.LoadSettingsToUi(AppState.AppSettings);
            });
        }

        Log2.WriteLineAt(LogLevel.Info, "=== Session RESET  ===", ConsoleColor.Green);

        Log2.WriteLineAt(LogLevel.Info, "=== Session RESET  ===", ConsoleColor.Green);

        Log2.WriteLineAt(LogLevel.Info, "=== Session RESET  ===", ConsoleColor.Green);

        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };
    }

    /// <summary>
    /// Maps the text argument, compared exactly and case-sensitively, onto an output source and
    /// then pushes it to the hardware.
    /// </summary>
    [ApiRoute("PUT", "Settings/OutputSource", "/{Source}", "Selects the input source to the Analyer DAC (output). This source can be a pair sine wave generators, a multitone sine generator, a white noise generator, or an exponetial chirp. See more at the <a href = \"https://wiki.example/DAC-Output-Block-Diagram\">Wiki</a><H3>Arguments</H3><B>Sine</B> Enables the sine generators. Note that each generator has its own enable controlled via Settings/SineGen.<br><B>Multitone</B> 'Multitone' enables the multitone generator.<br><B>WhiteNoise</B> 'WhiteNoise' enables the white noise generator.<br><B>ExpoChirp</B> 'ExpoChirp' enables the exponential chirp generator.<br><B>Off</B> 'Off' turns off all generators and send a stream of 0's to the DAC.<br><H3>Example</H3><code>HTTP PUT /Settings/OutputSource/Multitone<br><br>The above code will enable multitone output.")]
    public CounterResult SetOutputSource(string source)
    {
        bool error = false;

        switch (source)
        {
            case "Sine":
                {
                    AppState.AppSettings.AcqSettings.OutputSource = OutputSources.Sine;
                    break;
                }
            case "Multitone":
                {
                    AppState.AppSettings.AcqSettings.OutputSource = OutputSources.Multitone;
                    // Because ReturnWarning sets errorMessage, choosing Multitone stores the
                    // setting and updates the hardware, yet still answers with status 400 carrying
                    // this note.
                    ReturnWarning("NOTE: TONE ONE AND TONE 2 will be ignored when Multitone is set *except* for frequency analysis purposes");
                    break;
                }
            case "WhiteNoise":
                {
                    AppState.AppSettings.AcqSettings.OutputSource = OutputSources.WhiteNoise;
                    break;
                }

            case "ExpoChirp":
                {
                    AppState.AppSettings.AcqSettings.OutputSource = OutputSources.ExpoChirp;
                    break;
                }

            case "Off":
                {
                    AppState.AppSettings.AcqSettings.OutputSource = OutputSources.Off;
                    break;
                }

            // An unknown name leaves the stored source unchanged and skips the hardware update
            // below.
            default:
                {
                    error = true;
                    ReturnError("Did not recognize the source as a valid input. Please use Gen1, Gen2, ExpoChirp or Off");
                    break;
                }
        }

        if (!error)
        {
            // Update hardware in case we are idle
            AcquisitionController.SetOutputSource(AppState.AppSettings.AcqSettings.OutputSource);
        }


        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };
    }

    [ApiRoute("PUT", "Settings/NoiseGen", "/{Amplitude}", "Set the amplitude of the noise generator. The amplitude specified will be the RMS noise in a 20 to 20 kHz measurement bandwidth. <H3>Arguments</H3><B>Amplitude</b> Specifies the generator amplitude in dBV. Valid values are >= -120 dBV and <= 0 dBV<H3>Example</H3><br><code>HTTP PUT localhost:9401/Settings/NoiseGen/-10</code><br><br>Sets the noise generator to -10 dBV. The noise generator must also be selected via the Settings/OutputSource/WhiteNoise")]
    public CounterResult SetNoiseGenAmplitude(double amplitude)
    {
        // max appears only in the error text. The accepted range in the check below is -120 to 0
        // inclusive.
        double max = AppState.Engine.GainSteps.Max() - AppDefaults.NoiseGenHeadroomDb;

        if (amplitude < -120 || amplitude > 0)
        {
            ReturnError(string.Format("Amplitude must be >= -120 and <= {0}", max));
        }
        else
        {
            // Only the stored amplitude changes. The output source is chosen separately through
            // Settings/OutputSource.
            AppState.AppSettings.AcqSettings.SigGenWhiteNoiseAmpDbv = amplitude;
        }

        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };
    }

    [ApiRoute("PUT", "Settings/ExpoChirpGen", "/{AmplitudeDbv}/{WindowSec}/{SmoothingDenominator}/{RightAsReference}", "Set the amplitude and other parameters of the ExpoChirp (sweep) generator. The ExpoChirp generator is used for making swept frequency response measurements. See the ExpoChirp context menu for more information.<H3>Arguments</H3><B>AmplitudeDbv</b> Specifies the generator amplitude in dBV. Valid values are >= -120 dBV and <= 18 dBV.<br><B>WindowSec</b> Specifies windows to be applied in seconds. A value of 0 indicates no windowing is applied. The maximum value is 0.01 (10 mS)<br><B>SmoothingDenominator</b> Specifies the smoothing denominator. For example, a value of 48 means a 1/48th octavge smooth filter will be applied. A value of 0 indicates no smothing is applied.<br><B>RightAsReference</b> If 'True' then the response of the left channel input is shown relative to the right channel input. For this to yield a useful result, the pre-DUT signals should be split and applied to the right channel, and the left channel will capture the post-DUT signal<br><H3>Example</H3><br><code>HTTP PUT localhost:9401/Settings/ExpoChirpGen/-10/0.0/24/false/false</code><br><br>Sets the ExpoChirp generator to sweep at a level of -10 dBV, without any windowing applied, 1/24th octave smoothing. The absolute level will be displayed. In order for these settings to be used, you must also set PUT /OutputSource and then perform an acquisition.")]
    public CounterResult SetExpoChirpGen(double amplitudeDbv, double windowSec, int smoothingDenominator, string rightAsReference)
    {
        // The upper amplitude bound is the largest value in the engine's gain steps.
        int max = AppState.Engine.GainSteps.Max();

        // The switch on amplitudeDbv serves only as a chain of guards. The first failing check
        // reports its message and no setting is changed, and only when all pass does the default
        // case store all four values.
        switch (amplitudeDbv)
        {
            case var _ when amplitudeDbv < -120 || amplitudeDbv > max:
                ReturnError(string.Format("Amplitude must be >= -120 and <= {0}", max));
                break;
            case var _ when windowSec < 0 || windowSec > .01:
                ReturnError("WindowMs must be >= 0 and <= 0.01");
                break;
            case var _ when smoothingDenominator < 0 || smoothingDenominator > 96:
                ReturnError("Smoothing must be >= 0 and <= 96");
                break;
            // The comparison is case-sensitive, so only lowercase "true" or "false" is accepted.
            case var _ when rightAsReference != "true" && rightAsReference != "false":
                ReturnError("RightAsReference must be 'true' or 'false");
                break;
            default:
                AppState.AppSettings.AcqSettings.SigGenExpoChirpAmpDbv = amplitudeDbv;
                AppState.AppSettings.AcqSettings.FrWindowSec = windowSec;
                // A denominator of 0 is stored as SignalMath.SmoothingDivisor rather than as 0.
                // Example: 24 is stored as 24.
                AppState.AppSettings.FrSmoothingOctavesDenominator = smoothingDenominator == 0 ? SignalMath.SmoothingDivisor : smoothingDenominator;
                AppState.AppSettings.FrUseRightChannelAsReference = rightAsReference == "true" ? true : false;
                break;
        }

        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };
    }

    [ApiRoute("PUT", "Settings/AudioGen", "/{Generator}/{OnOff}/{Frequency}/{Amplitude}", "Set the specified generator ('Gen1' or 'Gen2') to 'On' or 'Off' and to the specified frequency and amplitude. For example to set Gen1 on and at a level of 0 dBV and 1 KHz, you would issue<H3>Example</H3><br><br><code>HTTP PUT localhost:9401/Settings/AudioGen/Gen1/On/1000/0</code><br><br><H3>Arguments</H3><B>Generator</B> Specifies which audio generator is being assigned. Valid values are 'Gen1' or 'Gen2'<br><B>On</B> Specifies if the generator should be on or off. Valid values are 'On' or 'Off'<br><B>Frequency</b> Specifies the generator frequency, in Hz. Valid values are >= 1 Hz and <= 96000 Hz.<br> <B>Amplitude</b> Specifies the generator amplitude in dBV. Valid values are >= -120 dBV and <= 6 dBV<H3>Example</H3><code>HTTP PUT /Settings/AudioGen/Gen2/On/1000/-10<br><br>Enables Gen2 @ 1 kHz and -10 dBV")]
    public CounterResult SetAudioGen(string generator, string onOff, double frequency, double amplitude)
    {
        // Every check below runs even after an earlier one fails, and the settings are written
        // only if no message was set. With several bad arguments, the client sees only the last
        // message.
        bool isGen1 = generator == "Gen1" ? true : false;
        bool isGen2 = generator == "Gen2" ? true : false;

        if(!isGen1 && !isGen2)
        {
            ReturnError("Generator should be 'Gen1' or 'Gen2'");
        }

        if (onOff != "On" && onOff != "Off")
        {
            ReturnError("Set to 'On' or 'Off'");
        }

        // The accepted range is 1 to 96000 Hz inclusive. Example: 0.5 is rejected and 1000 is
        // accepted.
        if(frequency < 1 || frequency > 96000)
        {
            ReturnError("Frequency should be >= 0 and <= 96000");
        }

        if(amplitude < -120 || amplitude > AppState.Engine.GainSteps.Max())
        {
            ReturnError(string.Format("Amplitude should be  >= -120 and <= {0}", AppState.Engine.GainSteps.Max()));
        }

        // At most one generator is updated, and nothing is updated if any earlier check reported a
        // problem.
        if (isGen1 && errorMessage == "")
        {
            AppState.AppSettings.AcqSettings.SigGen1Enabled = (onOff == "On") ? true : false;
            AppState.AppSettings.AcqSettings.SigGen1FreqHz = frequency;
            AppState.AppSettings.AcqSettings.SigGen1AmpDbv = amplitude;
        } else if (isGen2 && errorMessage == "")
        {
            AppState.AppSettings.AcqSettings.SigGen2Enabled = (onOff == "On") ? true : false;
            AppState.AppSettings.AcqSettings.SigGen2FreqHz = frequency;
            AppState.AppSettings.AcqSettings.SigGen2AmpDbv = amplitude;
        }

        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };

    }

    [ApiRoute("PUT", "Settings/IdleGen", "/{OnOff}", "Enables or disables idle tone generation. <H3>Arguments</H3><B>On</B> Specifies if the idle generation should be on or off. Valid values are 'On' or 'Off'<br><H3>Example</H3><code>HTTP PUT /Settings/IdleGen/On</code>")]
    public CounterResult SetIdleGen(string onOff)
    {
        // A bad value sets the error status but does not stop the steps below. Any value other
        // than "On" turns the button and the idle tone off.
        if (onOff != "On" && onOff != "Off")
        {
            ReturnError("Set to 'On' or 'Off'");
        }

        // The button state is set to match the idle-tone state applied on the next line.
        ControlPanelBuilder.SetButtonOn(ButtonId.OctaveResolutionProgress, onOff == "On");

        AcquisitionController.ToggleIdleTone(onOff == "On");

        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };
    }

    [ApiRoute("PUT", "Settings/BufferSize", "/{Size}", "Sets the size of the buffer for the next acquisition.<br><br><H3>Arguments</H3><B>Size:</B> The size of the acquisition buffer. This must be between 2048 and 262144 (inclusive) and must be a power of 2<H3>Example</H3><code>HTTP PUT /Settings/BufferSize/32768<br><br>")]
    public CounterResult SetBufferSize(int size)
    {
        // The value is stored for the next acquisition as given; this handler makes no range or
        // power-of-two check.
        AppState.AppSettings.AcqSettings.BufferSize = size;
        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };
    }

    [ApiRoute("PUT", "Settings/Input/Max", "/{MaxInputLevelDbv}", "Sets the attenuator state so that the maximum input level is the specified value.On the QA402, the allowed values are '6' and '26'. When '6' is specified, the maximum input value before clipping occurswill be +6 dBV. When '26' is specified, the maximum input value before clipping occurs is +26 dBV<H3>Arguments</H3><B>MaxInputLevelDbv:</B> The maximum allowed value before clipping will occur. Valid values are 6 dBV and 26 dBV<br><H3>Example</H3><code>HTTP PUT /Settings/Input/Max/26<br><br><br>")]
    public CounterResult SetInputMaxLevel(int maxInputLevel)
    {
        // The busy warning does not stop the change below; it only makes the reply a 400.
        if(IsAcquisitionBusy())
        {
            ReturnWarning("Cannot change ranges while AutoIrQuality is on");
        }

        // The allowed levels come from the engine's AllBins. Example: with {6, 26} the message
        // reads "Value must be 6dBV or 26".
        if (!AppState.Engine.AllBins.Contains(maxInputLevel))
        {
            ReturnError("Value must be " + string.Join("dBV or ", AppState.Engine.AllBins));
        }
        else
        {
            // The input range is changed on the UI thread because this handler runs on a
            // thread-pool thread.
            AppState.MainWindow.InvokeIfRequired(form => AcquisitionController.SetMaxInput(maxInputLevel, true, true));
        }

        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };
    }


    [ApiRoute("GET", "SnrDb", "/{FundFreq}/{MinFreq}/{MaxFreq}", "Gets the SNR of the prior acquisition, expressed in decibels.<br><br><H3>Arguments:</H3><B>FundFreq:</B> The frequency of the fundamental<br><B>MinFreq:</B> The starting frequency for the noise measurement<br><B>MaxFreq:</B> The maximum frequency at which harmonics and noise will be considered. This must be below the nyquist frequency (0.5 sample rate)<br><br><H3>Example</H3><code>GET SnrDb/1000/100/20000</code><br><br><H3>Sample returned by server</H3>{\"SessionId\":\"286930\", \"Left\":\"-101.929476869617\", \"Right\":\"-98.8973249362777\"}")]
    public SweepPointResult GetSnrDb(double fundHz, double minHz, double maxHz)
    {
        double min = minHz;
        double max = maxHz;

        // These checks only set the reply status. Both channels are still computed from the last
        // acquisition and returned.
        if (min >= max)
        {
            ReturnError("minFreq must be less than or equal to maximum Frequency");
        }

        if (min < 1)
        {
            ReturnError("Noise computation minFreq must be >1");
        }

        // The fundamental is excluded as a band of ±5% around fundHz. Example: 1000 Hz gives 950
        // to 1050 Hz. RateToBufferRatio is the Hz spacing per spectrum bin, used to turn these
        // frequencies into bins.
        double channelAResults = SignalExtensions.ToDecibels(SpectrumMath.ComputeNoiseRatio(AppState.CurrentResult.SpectrumLeft, AppState.CurrentResult.Settings.RateToBufferRatio, minHz, maxHz, fundHz * .95, fundHz * 1.05));
        double channelBResults = SignalExtensions.ToDecibels(SpectrumMath.ComputeNoiseRatio(AppState.CurrentResult.SpectrumRight, AppState.CurrentResult.Settings.RateToBufferRatio, minHz, maxHz, fundHz * .95, fundHz * 1.05));

        return new SweepPointResult()
        {
            Index = AppState.CurrentResult.Cookie,
            Left = channelAResults,
            Right = channelBResults
        };
    }


    [ApiRoute("GET", "ThdDb", "/{FundFreq}/{MaxFreq}", "Gets the THD of the prior acquisition, expressed in decibels.<br><br><H3>Arguments:</H3><B>FundFreq:</B> The frequency of the fundamental<br><B>MaxFreq:</B> The maximum frequency at which harmonics will be considered. This must be below the nyquist frequency (0.5 sample rate)<br><br><H3>Example</H3><code>GET ThdDb/1000/20000</code><br><br><H3>Sample returned by server</H3>{\"SessionId\":\"286930\", \"Left\":\"-101.929476869617\", \"Right\":\"-98.8973249362777\"}")]
    public SweepPointResult GetThdDb(double fundHz, double maxHz)
    {
        // No argument checks are made here. The same ±5% band marks the fundamental, and maxHz
        // bounds the harmonics taken into account.
        double channelAResults = SignalExtensions.ToDecibels(SpectrumMath.ComputeThd(AppState.CurrentResult.SpectrumLeft, AppState.CurrentResult.Settings.RateToBufferRatio, maxHz, fundHz * .95, fundHz * 1.05));
        double channelBResults = SignalExtensions.ToDecibels(SpectrumMath.ComputeThd(AppState.CurrentResult.SpectrumRight, AppState.CurrentResult.Settings.RateToBufferRatio, maxHz, fundHz * .95, fundHz * 1.05));

        return new SweepPointResult()
        {
            Index = AppState.CurrentResult.Cookie,
            Left = channelAResults,
            Right = channelBResults
        };
    }

    [ApiRoute("GET", "ThdPct", "/{FundFreq}/{MaxFreq}", "Gets the THD of the prior acquisition, expressed in percent (0 to 100).<H3>Arguments:</H3><B>FundFreq:</B> The frequency of the fundamental<br><B>MaxFreq:</B> The maximum frequency at which harmonics will be considered. This should be below the nyquist frequency (0.5 sample rate)<br><br><H3>Example:</H3><code>GET ThdPct/1000/20000</code><br><br><H3>Sample returned by server</H3>{\"SessionId\":\"286930\", \"Left\":\"0.001698239\", \"Right\":\"0.00153382\"}")]
    public SweepPointResult GetThdPct(double fundHz, double maxHz)
    {
        // Same THD computation as GetThdDb, with the decibel value passed through RatioToPercent
        // before it is returned.
        double channelAResults = ArrayHelpers.RatioToPercent(SignalExtensions.ToDecibels(SpectrumMath.ComputeThd(AppState.CurrentResult.SpectrumLeft, AppState.CurrentResult.Settings.RateToBufferRatio, maxHz, fundHz * .95, fundHz * 1.05)));
        double channelBResults = ArrayHelpers.RatioToPercent(SignalExtensions.ToDecibels(SpectrumMath.ComputeThd(AppState.CurrentResult.SpectrumRight, AppState.CurrentResult.Settings.RateToBufferRatio, maxHz, fundHz * .95, fundHz * 1.05)));

        return new SweepPointResult()
        {
            Index = AppState.CurrentResult.Cookie,
            Left = channelAResults,
            Right = channelBResults
        };
    }

    [ApiRoute("GET", "ThdnDb", "/{FundFreq}/{MinFreq}/{MaxFreq}", "Gets the THD+N of the prior acquisition, expressed in decibels.<br><br><H3>Arguments:</H3><B>FundFreq:</B> The frequency of the fundamental<br><B>MinFreq:</B> The minimum used for the start of the noise calculation<br><B>MaxFreq:</B> The maximum frequency for the noise calculation. This should be below the nyquist frequency (0.5 sample rate)<br><br><H3>Example</H3><code>GET ThdDb/1000/20000</code><br><br><H3>Sample returned by server</H3>{\"SessionId\":\"286930\", \"Left\":\"-101.929476869617\", \"Right\":\"-98.8973249362777\"}")]
    public SweepPointResult GetThdnDb(double fundHz, double minHz, double maxHz)
    {
        double min = minHz;
        double max = maxHz;

        // The usual ordering and minimum checks, plus a Nyquist bound. Example: a 48000 Hz sample
        // rate allows maxHz up to 24000. A failed check still lets the computation below run.
        if (min >= max)
        {
            ReturnError("minFreq must be less than or equal to maximum Frequency");
        }

        if (min < 1)
        {
            ReturnError("Noise computation minFreq must be >1");
        }

        if (max > 0.5 * AppState.CurrentResult.Settings.SampleRate)
        {
            ReturnError("Maximum frequency must be <= Fs/2=0.5 sampleRate");
        }

        // Applies the harmonic-ratio computation to each channel between minHz and maxHz, with the
        // fundamental marked by the ±5% band around fundHz.
        double channelAResults = SignalExtensions.ToDecibels(SpectrumMath.ComputeHarmonicRatio(AppState.CurrentResult.SpectrumLeft, AppState.CurrentResult.Settings.RateToBufferRatio, minHz, maxHz, fundHz * .95, fundHz * 1.05));
        double channelBResults = SignalExtensions.ToDecibels(SpectrumMath.ComputeHarmonicRatio(AppState.CurrentResult.SpectrumRight, AppState.CurrentResult.Settings.RateToBufferRatio, minHz, maxHz, fundHz * .95, fundHz * 1.05));

        return new SweepPointResult()
        {
            Index = AppState.CurrentResult.Cookie,
            Left = channelAResults,
            Right = channelBResults
        };

    }

    [ApiRoute("GET", "ThdnPct", "/{FundFreq}/{MinFreq}/{MaxFreq}", "Gets the THD of the prior acquisition, expressed in percent (0 to 100).<H3>Arguments:</H3><B>FundFreq:</B> The frequency of the fundamental<br><B>MinFreq:</B> The minimum used for the start of the noise calculation<br><B>MaxFreq:</B> The maximum frequency for the noise calculation. This should be below the nyquist frequency (0.5 sample rate)<br><br><H3>Example:</H3><code>GET ThdPct/1000/20000</code><br><br><H3>Sample returned by server</H3>{\"SessionId\":\"286930\", \"Left\":\"0.001698239\", \"Right\":\"0.00153382\"}")]
    public SweepPointResult GetThdnPct(double fundHz, double minHz, double maxHz)
    {
        double min = minHz;
        double max = maxHz;

        if (min >= max)
        {
            ReturnError("minFreq must be less than or equal to maximum Frequency");
        }

        if (min < 1)
        {
            ReturnError("Noise computation minFreq must be >1");
        }

        if (max > 0.5 * AppState.CurrentResult.Settings.SampleRate)
        {
            ReturnError("Maximum frequency must be <= Fs/2=0.5 sampleRate");
        }

        // Same computation as GetThdnDb, with the decibel value passed through RatioToPercent.
        double channelAResults = ArrayHelpers.RatioToPercent(SignalExtensions.ToDecibels(SpectrumMath.ComputeHarmonicRatio(AppState.CurrentResult.SpectrumLeft, AppState.CurrentResult.Settings.RateToBufferRatio, minHz, maxHz, fundHz * .95, fundHz * 1.05)));
        double channelBResults = ArrayHelpers.RatioToPercent(SignalExtensions.ToDecibels(SpectrumMath.ComputeHarmonicRatio(AppState.CurrentResult.SpectrumRight, AppState.CurrentResult.Settings.RateToBufferRatio, minHz, maxHz, fundHz * .95, fundHz * 1.05)));

        return new SweepPointResult()
        {
            Index = AppState.CurrentResult.Cookie,
            Left = channelAResults,
            Right = channelBResults
        };
    }

    [ApiRoute("GET", "RmsDbv", "/{StartFreq}/{EndFreq}", "Computes the RMS of the prior acquisition, measured across the frequency bounds, and expressed in dBV<H3>Arguments:</H3><B>StartFreq:</B> The starting frequency for the computation.<br><B>EndFreq:</B> The ending frequency for the computation.<br><br><H3>Example:</H3><p style=\"background:silver\"><code>GET RmsDbv/20/20000</code></p>The code above will compute the RMS value in dBV of the acquired data from 20 to 20 KHz. <H3>Sample returned by server</H3>{\"SessionId\":\"286930\", \"Left\":\"-10.00\", \"Right\":\"-10.00\"}")]
    public SweepPointResult GetRmsDbv(double startHz, double endHz)
    {
        double min = startHz;
        double max = endHz;

        if (min >= max)
        {
            ReturnError("minFreq must be less than or equal to maximum Frequency");
        }

        if (min < 1)
        {
            ReturnError("Noise computation minFreq must be >1");
        }

        if (max > 0.5 * AppState.CurrentResult.Settings.SampleRate)
        {
            ReturnError("Maximum frequency must be <= Fs/2=0.5 sampleRate");
        }

        // Only the scaling output is used. It corrects the summed band power for the window type
        // recorded with the last acquisition.
        SpectrumMath.GetWindowFactors(AppState.CurrentResult.Settings.WindowType, out double _, out double winScaling);

        // Sums power from min to max for each channel. The two zeros are the exclusion-band
        // bounds, so here no band is left out.
        double channelAResults = SignalExtensions.ToDecibels(SpectrumMath.SumBandPower(AppState.CurrentResult.SpectrumLeft, AppState.CurrentResult.Settings.RateToBufferRatio, winScaling, min, max, 0, 0));
        double channelBResults = SignalExtensions.ToDecibels(SpectrumMath.SumBandPower(AppState.CurrentResult.SpectrumRight, AppState.CurrentResult.Settings.RateToBufferRatio, winScaling, min, max, 0, 0));

        return new SweepPointResult()
        {
            Index = AppState.CurrentResult.Cookie,
            Left = channelAResults,
            Right = channelBResults
        };
    }

    [ApiRoute("GET", "PeakDbv", "/{StartFreq}/{EndFreq}", "Returns highest peak in dBV between the specified frequencies.<H3>Arguments:</H3><B>StartFreq:</B> The starting frequency for the computation.<br><B>EndFreq:</B> The ending frequency for the computation.<br><br><H3>Example:</H3><p style=\"background:silver\"><code>GET PeakDbv/20/20000</code></p>The code above will compute the highest peak value in dBV of the acquired data from 20 to 20 KHz. <H3>Sample returned by server</H3>{\"SessionId\":\"286930\", \"Left\":\"-10.00\", \"Right\":\"-10.00\"}")]
    public SweepPointResult GetPeakDbv(double startHz, double endHz)
    {
        double min = startHz;
        double max = endHz;

        if (min >= max)
        {
            ReturnError("minFreq must be less than or equal to maximum Frequency");
        }

        if (min < 1)
        {
            ReturnError("Noise computation minFreq must be >1");
        }

        if (max > 0.5 * AppState.CurrentResult.Settings.SampleRate)
        {
            ReturnError("Maximum frequency must be <= Fs/2=0.5 sampleRate");
        }

        // Computes the windowed power over the requested band for each channel and converts it to
        // decibels.
        double channelAResults = SignalExtensions.ToDecibels(SpectrumMath.ComputeWindowedPower(AppState.CurrentResult.SpectrumLeft, AppState.CurrentResult.Settings.RateToBufferRatio, min, max));
        double channelBResults = SignalExtensions.ToDecibels(SpectrumMath.ComputeWindowedPower(AppState.CurrentResult.SpectrumRight, AppState.CurrentResult.Settings.RateToBufferRatio, min, max));

        return new SweepPointResult()
        {
            Index = AppState.CurrentResult.Cookie,
            Left = channelAResults,
            Right = channelBResults
        };
    }

    [ApiRoute("GET", "PeakHz", "/{StartFreq}/{EndFreq}", "Returns the frequency of the highest peak between the specified frequencies.<H3>Arguments:</H3><B>StartFreq:</B> The starting frequency for the computation.<br><B>EndFreq:</B> The ending frequency for the computation.<br><br><H3>Example:</H3><p style=\"background:silver\"><code>GET PeakHz/20/20000</code></p>The code above will find the frequency with the largest amplitude in the acquired data from 20 to 20 KHz. <H3>Sample returned by server</H3>{\"SessionId\":\"286930\", \"Left\":\"996.32\", \"Right\":\"996.32\"}")]
    public SweepPointResult GetPeakHz(double startHz, double endHz)
    {
        double min = startHz;
        double max = endHz;

        if (min >= max)
        {
            ReturnError("minFreq must be less than or equal to maximum Frequency");
        }

        if (min < 1)
        {
            ReturnError("Noise computation minFreq must be >1");
        }

        if (max > 0.5 * AppState.CurrentResult.Settings.SampleRate)
        {
            ReturnError("Maximum frequency must be <= Fs/2=0.5 sampleRate");
        }

        // Returns a frequency in Hz rather than a level, so no decibel conversion is applied.
        double channelAResults = SpectrumMath.FindPeakFrequency(AppState.CurrentResult.SpectrumLeft, AppState.CurrentResult.Settings.RateToBufferRatio, min, max);
        double channelBResults = SpectrumMath.FindPeakFrequency(AppState.CurrentResult.SpectrumRight, AppState.CurrentResult.Settings.RateToBufferRatio, min, max);

        return new SweepPointResult()
        {
            Index = AppState.CurrentResult.Cookie,
            Left = channelAResults,
            Right = channelBResults
        };
    }

    [ApiRoute("GET", "Data/Frequency/Input", "", "Returns the frequency-series input data of the prior acquisition, with the data represented as linear value (that is, a 1 kHz tone at 0 dBV will be reported as 1.0000). The data will be returned in a DoubleArrayResult JSON element. The Dx element will represent the spacing of each FFT bin.<H3>Arguments:</H3>None")]
    public SpectrumResult GetFrequencyInputData()
    {
        // The arrays from the last acquisition are handed to the formatter as stored. Dx is the
        // bin spacing in Hz, and Points reports the buffer size setting of that acquisition.
        return new SpectrumResult()
        {
            Index = AppState.CurrentResult.Cookie,
            Dx = AppState.CurrentResult.Settings.RateToBufferRatio,
            Left = AppState.CurrentResult.SpectrumLeft,
            Right = AppState.CurrentResult.SpectrumRight,
            Points = AppState.CurrentResult.Settings.BufferSize
        };
    }

    [ApiRoute("GET", "Data/Time/Input", "", "Returns the time-series input data of the prior acquisition, with the data representing volts. The data will be returned in a DoubleArrayResult JSON element. The Dx element will represent the sample interval (1/sample rate).<H3>Arguments:</H3>None")]
    public SpectrumResult GetTimeInputData()
    {
        // Dx is the sample interval. Example: at 48000 Hz it is 1/48000, about 20.8 microseconds.
        return new SpectrumResult()
        {
            Index = AppState.CurrentResult.Cookie,
            Dx = 1.0/AppState.CurrentResult.Settings.SampleRate,
            Left = AppState.CurrentResult.ResultLeft,
            Right = AppState.CurrentResult.ResultRight,
            Points = AppState.CurrentResult.Settings.BufferSize
        };
    }

    [ApiRoute("PUT", "Graph", "/{Axis}/{Min}/{Max}", "Sets the axis magnitude of the frequency display window. <H3>Arguments:</H3><B>Axis:</B> Specifies the axis. Must be either 'XAxis' or 'YAxis'<B>Max:</B> An integer Specifying the maximum value for the indicated graph axis.<B>Min:</B> An integer specyfing the minimum value for the indicated graph axis.<H3>Example:</H3><code>PUT Graph/YAxis/10/-100</code><br><br>")]
    public CounterResult SetGraphAxis(string axis, int min, int max)
    {
        // Validation only sets the status. An unknown axis changes neither range below, yet the
        // preset and redraw steps still run.
        if (axis != "XAxis" && axis != "YAxis")
        {
            ReturnError("Axis must be 'XAxis' or 'YAxis'");
        }

        if (max <= min)
        {
            ReturnError("Min must be smaller than Max");
        }

        // The preset is applied before the limits so that the chosen limits are not replaced by
        // the preset's own.
        AppState.AppSettings.UiSettings.SetPreset(GraphType.SpectrumAbsolute);

        if (axis == "XAxis")
        {
            AppState.AppSettings.UiSettings.XMax = max;
            AppState.AppSettings.UiSettings.XMin = min;
        }

        if (axis == "YAxis")
        {
            AppState.AppSettings.UiSettings.YMax = max;
            AppState.AppSettings.UiSettings.YMin = min;
        }

        // Run on the UI thread so the display is rebuilt with the new axis limits.
        AppState.MainWindow.InvokeIfRequired(form => AcquisitionController.FinishAcquisition());

        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };
    }

    /// <summary>
    /// Starts an acquisition and awaits its completion. HandleRequest then reads the finished
    /// task's result by reflection, so the HTTP reply is sent only after the acquisition ends.
    /// </summary>
    [ApiRoute("POST", "Acquisition", "", "Starts a new acquisition and blocks until the acquisition is complete. If you attached json body to the post body, then that will be decoded from mime64 data into double arrays, and that will be used as the output data. This double array is represented as volts on the QA402 output.")]
    public async Task<CounterResult> RunAcquisition()
    {
        // When another acquisition route already holds the semaphore, the call is answered at once
        // with a warning instead of waiting in line behind it.
        if (semaphoreSlim.CurrentCount <= 0)
        {
            ReturnWarning(Strings.Get(64863));
            return new CounterResult()
            {
                Value = AppState.CurrentResult.Cookie,
            };
        }

        await semaphoreSlim.WaitAsync();

        try
        {
            double[] left = null;
            double[] right = null;

            // The optional body is JSON with two base64 strings, First and Second, decoded into
            // the left and right output arrays. Without a body, both stay null.
            if (bodyString != "")
            {
                StringPair jsonAcquisitionData = JsonSerializer.Deserialize<StringPair>(bodyString);
                left = ConvertToDoubleArray(jsonAcquisitionData.First);
                right = ConvertToDoubleArray(jsonAcquisitionData.Second);
            }

            // The engine refuses acquisitions while it is calibrating; in that case nothing is
            // started and only the warning is returned.
            if (!AppState.Engine.AcquisitionAllowed)
            {
                ReturnWarning("Cannot start acquisition while calibrating");
            }
            else
            {
                await AcquisitionController.StartAsync(left, right);

                // A busy-after-measure status after the await is reported as a warning even though
                // the call itself completed.
                if (AppState.Engine.GetStatusCode() == DeviceState.BusyPostMeasure)
                {
                    ReturnWarning("Must wait for prior acquisition to complete");
                }
            }

            return new CounterResult()
            {
                Value = AppState.CurrentResult.Cookie,
            };
        }
        finally
        {
            // Released in finally so that an exception, for example from bad JSON or base64, never
            // leaves the gate closed for later requests.
            semaphoreSlim.Release();
        }
    }

    /// <summary>
    /// Shares the semaphore with RunAcquisition but holds it only while starting the acquisition.
    /// Completion must be polled through GetAcquisitionBusy.
    /// </summary>
    [ApiRoute("POST", "AcquisitionAsync", "", "Starts a new acquisition and returns immediately. You must use GET AcquisitionBusy to determine if the acquisition has finished or not. A body, if present, is always ignored.")]
    public async Task<CounterResult> StartAcquisitionAsync()
    {
        if (semaphoreSlim.CurrentCount <= 0)
        {
            ReturnWarning(Strings.Get(64881));
            return new CounterResult()
            {
                Value = AppState.CurrentResult.Cookie,
            };
        }

        await semaphoreSlim.WaitAsync();

        try
        {
            if (!AppState.Engine.AcquisitionAllowed)
            {
                ReturnWarning("Cannot start acquisition while calibrating");
            }
            else
            {
                // The task is discarded on purpose, so this method returns, and the semaphore is
                // released, as soon as the start call has been issued.
                _ = AcquisitionController.StartAsync(null, null);
            }

            return new CounterResult()
            {
                Value = AppState.CurrentResult.Cookie,
            };
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }

    /// <summary>
    /// Used by SetInputMaxLevel; it checks the same state as GetAcquisitionBusy.
    /// </summary>
    private bool IsAcquisitionBusy()
    {
        return AcquisitionController.State == ConnectionState.Acquiring;
    }

    [ApiRoute("GET", "AcquisitionBusy", "", "Returns 'true' while an acquisition is underway.")]
    public FlagResult GetAcquisitionBusy()
    {
        // Flag is true only while the controller is in the Acquiring state. Either way, Value
        // carries the current result cookie.
        if (AcquisitionController.State == ConnectionState.Acquiring)
        {
            return new FlagResult()
            {
                Value = AppState.CurrentResult.Cookie,
                Flag = true
            };
        }

        return new FlagResult()
        {
            Value = AppState.CurrentResult.Cookie,
            Flag = false
        };
    }

    [ApiRoute("POST", "AuditionStart", "/{outputFullScale}/{fileName}/{volume}/{repeat}", "Initiates playback of the specified WAV file. The WAV file must be at the system sample rate.<H3>Arguments:</H3><B>outputFullScale:</B> Specifies the maximum output range of the DAC relay (+18 dBV, +8, -2 or -12) <br><B>fileName:</B> Loads WAV from a specified URL-encoded file name.<br><B>volume:</B> A value from 0..1.0.<br><B>repeat:</B> True or False. If True, the WAV will be looped until stopped via AuditionStop<br><H3>Example:</H3><code>POST /AuditionStart/-2/myfile.wav/0.9/false</code><br><br>")]
    public CounterResult StartAudition(int maxDbv, string fileName, double volume, bool repeat)
    {
        // The file is looked up in the application data folder, like LoadSettingsFromFile.
        string totalFilename = Path.Combine(AppDefaults.AppDataFolder, fileName);

        if (!File.Exists(totalFilename))
        {
            ReturnError(@"File '" + totalFilename + "' not found");
        }
        else
        {
            // Loading and playing happen only when the file exists; maxDbv selects the output
            // range, and repeat loops playback until AuditionStop.
            Playback.LoadFile(totalFilename, null);
            Playback.Play(maxDbv, volume, repeat);
        }

        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };
    }

    [ApiRoute("PUT", "AuditionVolume", "/{volume}", "Adjusts the volume of a wav playback<H3>Arguments:</H3><B>volume:</B> A value from 0 to 1.0.<br><H3>Example:</H3><code>PUT /AuditionVolume/0.8</code><br><br>")]
    public CounterResult SetAuditionVolume(double volume)
    {
        // The volume is passed straight to playback without a range check here.
        Playback.SetGain(volume);
        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };
    }

    [ApiRoute("POST", "AuditionStop", "", "Stops playback of a WAV file.<H3>Arguments:</H3>The request accepts no arguments.<H3>Example:</H3><code>POST /AuditionStop</code><br><br>")]
    public CounterResult StopAudition()
    {
        Playback.Stop();
        return new CounterResult()
        {
            Value = AppState.CurrentResult.Cookie,
        };
    }

    /// <summary>
    /// Decodes base64 into raw doubles, 8 bytes each, in the platform's native byte order. Example:
    /// 16 decoded bytes give 2 doubles. BlockCopy throws if the byte count is not a multiple of 8,
    /// and RunAcquisition's caller then answers 400.
    /// </summary>
    private double[] ConvertToDoubleArray(string mime64)
    {
        Byte[] bytes = Convert.FromBase64String(mime64);
        double[] data = new double[bytes.Length / 8];
        Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
        return data;
    }
}
#pragma warning restore CA1822
