using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

/// <summary>
/// Client of the program's own analyzer: every operation goes through the REST API of HttpApiServer
/// (src/Server/HttpApiServer.cs) on localhost port 9401. Used by the test plugins, the calibration and the page checks.
/// </summary>
public static class Analyzer
{
    /// <summary>
    /// One client is shared by all calls, so header changes in AnalyzerGET affect every request.
    /// </summary>
    private static HttpClient httpClient;
    private static string server;

    /// <summary>
    /// Left and right channel values of a measurement (dBV, dB or Hz, depending on the measurement)
    /// </summary>
    public class MeasurementResult
    {
        public double Left;
        public double Right;

        public double LeftDb => Left;
        public double RightDb => Right;
        public double LeftLevel => Left;
        public double RightLevel => Right;
    }

    /// <summary>
    /// Left and right channel data of the last acquisition. BinSize is the spacing of the values (Hz or seconds)
    /// </summary>
    public class ChannelData
    {
        public double[] Left;
        public double[] Right;
        public double BinSize;
    }

    static Analyzer()
    {
        // The trailing slash is required so relative paths such as "Settings/Default" are appended
        // rather than replacing the last segment.
        SetServer("http://localhost:9401/");
    }

    private static void SetServer(string s)
    {
        server = s;
        httpClient = new HttpClient { BaseAddress = new Uri(server) };
    }

    /// <summary>
    /// Loads a settings file from the application data folder
    /// </summary>
    public static async Task LoadSettingsFile(string fileName)
    {
        // Escaping keeps slashes and spaces in the name inside a single path segment.
        await AnalyzerPUT("Settings/LoadFromFile/" + Uri.EscapeDataString(fileName));
    }

    /// <summary>
    /// These aliases all issue the same request.
    /// </summary>
    public static Task LoadSettingsFromFile(string fileName) => LoadSettingsFile(fileName);
    public static Task LoadSettings(string fileName) => LoadSettingsFile(fileName);
    public static Task Restore(string fileName) => LoadSettingsFile(fileName);
    public static Task LoadSetup(string fileName) => LoadSettingsFile(fileName);

    /// <summary>
    /// Returns to the default settings, then loads the settings file if one is given
    /// </summary>
    public static async Task ResetSettings(string fileName)
    {
        await AnalyzerPUT("Settings/Default");

        // Only the empty string skips the load. A null name would reach Uri.EscapeDataString,
        // which throws for null.
        if (fileName != "")
        {
            await LoadSettingsFile(fileName);
        }
    }

    /// <summary>
    /// Sets the X axis of the main graph
    /// </summary>
    public static async Task SetFrequencyAxis(int min, int max)
    {
        await AnalyzerPUT("Graph/XAxis/" + min + "/" + max);
    }

    /// <summary>
    /// Sets the Y axis of the main graph
    /// </summary>
    public static async Task SetAmplitudeAxis(int min, int max)
    {
        await AnalyzerPUT("Graph/YAxis/" + min + "/" + max);
    }

    /// <summary>
    /// Sets the acquisition buffer size (FFT size)
    /// </summary>
    public static async Task SetFftSize(uint size)
    {
        await AnalyzerPUT("Settings/BufferSize/" + size);
    }

    /// <summary>
    /// Sets the full scale input level in dBV. With roundUp, the smallest input range that holds the level is used
    /// (the largest if none does).
    /// </summary>
    public static async Task SetInputRange(int levelDbv, bool roundUp)
    {
        if (roundUp)
        {
            // If AllBins held 0, 6, 12 and 18, a level of 5 would become 6, and a level of 20
            // would become 18.
            List<int> ranges = AppState.Engine.AllBins.Where(l => l >= levelDbv).ToList();
            levelDbv = ranges.Count > 0 ? ranges.Min() : AppState.Engine.AllBins.Max();
        }

        await AnalyzerPUT("Settings/Input/Max/" + levelDbv);
    }

    public static Task SetInput(int levelDbv, bool roundUp) => SetInputRange(levelDbv, roundUp);
    public static Task SetInputLevel(int levelDbv, bool roundUp) => SetInputRange(levelDbv, roundUp);

    /// <summary>
    /// Sets sine generator 1 (frequency in Hz, level in dBV) on or off and selects the sine output
    /// </summary>
    public static async Task SetGenerator(double freqHz, double levelDbv, bool on)
    {
        await AnalyzerPUT("Settings/AudioGen/Gen1/" + (on ? "On" : "Off") + "/" + freqHz + "/" + levelDbv);
        // The source is switched only after the generator request succeeded, because
        // EnsureSuccessStatusCode throws otherwise.
        await AnalyzerPUT("Settings/OutputSource/Sine");
    }

    public static Task SetOutput(double freqHz, double levelDbv, bool on) => SetGenerator(freqHz, levelDbv, on);
    public static Task SetOutput1Level(double freqHz, double levelDbv, bool on) => SetGenerator(freqHz, levelDbv, on);
    public static Task PlaySineTone(double freqHz, double levelDbv, bool on) => SetGenerator(freqHz, levelDbv, on);

    /// <summary>
    /// Runs one acquisition with the current settings and returns when it is complete
    /// </summary>
    public static async Task DoAcquisition()
    {
        await AnalyzerPOST("Acquisition", "");
    }

    public static Task Acquire() => DoAcquisition();

    /// <summary>
    /// RMS level in dBV between the two frequencies, of the last acquisition
    /// </summary>
    public static async Task<MeasurementResult> MeasureRms(double startHz, double stopHz)
    {
        return await AnalyzerGETResult("RmsDbv/" + startHz + "/" + stopHz);
    }

    public static Task<MeasurementResult> ComputeRms(double startHz, double stopHz) => MeasureRms(startHz, stopHz);
    public static Task<MeasurementResult> MeasureNoise(double startHz, double stopHz) => MeasureRms(startHz, stopHz);

    /// <summary>
    /// Level in dBV of the highest peak between the two frequencies, of the last acquisition
    /// </summary>
    public static async Task<MeasurementResult> MeasureLevel(double startHz, double stopHz)
    {
        return await AnalyzerGETResult("PeakDbv/" + startHz + "/" + stopHz);
    }

    /// <summary>
    /// Frequency in Hz of the highest peak between the two frequencies, of the last acquisition
    /// </summary>
    public static async Task<MeasurementResult> MeasurePeakFrequency(double startHz, double stopHz)
    {
        return await AnalyzerGETResult("PeakHz/" + startHz + "/" + stopHz);
    }

    /// <summary>
    /// THD in dB of the last acquisition, harmonics up to maxHz
    /// </summary>
    public static async Task<MeasurementResult> MeasureThd(double fundHz, double maxHz)
    {
        return await AnalyzerGETResult("ThdDb/" + fundHz + "/" + maxHz);
    }

    public static Task<MeasurementResult> GetTHD(double fundHz, double maxHz) => MeasureThd(fundHz, maxHz);
    public static Task<MeasurementResult> GetHarmonicDistortion(double fundHz, double maxHz) => MeasureThd(fundHz, maxHz);
    public static Task<MeasurementResult> ThdDb(double fundHz, double maxHz) => MeasureThd(fundHz, maxHz);

    /// <summary>
    /// THD+N in dB of the last acquisition, noise between minHz and maxHz
    /// </summary>
    public static async Task<MeasurementResult> MeasureThdN(double fundHz, double minHz, double maxHz)
    {
        return await AnalyzerGETResult("ThdnDb/" + fundHz + "/" + minHz + "/" + maxHz);
    }

    public static Task<MeasurementResult> GetTHDpN(double fundHz, double minHz, double maxHz) => MeasureThdN(fundHz, minHz, maxHz);
    public static Task<MeasurementResult> ThdnDb(double fundHz, double minHz, double maxHz) => MeasureThdN(fundHz, minHz, maxHz);

    /// <summary>
    /// Selects the output source
    /// </summary>
    public static async Task QaGenerate(RalleTra.OutputSources source)
    {
        await AnalyzerPUT("Settings/OutputSource/" + source);
    }

    /// <summary>
    /// Turns the output off
    /// </summary>
    public static async Task QaGenerateStop()
    {
        await AnalyzerPUT("Settings/OutputSource/Off");
    }

    /// <summary>
    /// Sets the expo chirp (level in dBV, window, smoothing, right channel as reference) and runs an acquisition.
    /// The REST API has no setting for plotAsGain.
    /// </summary>
    public static async Task QaMeasure(double levelDbv, double windowSec, int smoothingDenominator, bool rightAsReference, bool plotAsGain)
    {
        // The values are sent in this fixed order, and the booleans as lowercase "true" or
        // "false".
        await AnalyzerPUT("Settings/ExpoChirpGen/" + levelDbv + "/" + windowSec + "/" + smoothingDenominator + "/" + (rightAsReference ? "true" : "false"));
        await DoAcquisition();
    }

    /// <summary>
    /// Plays the given output buffers (volts) and acquires in the same step
    /// </summary>
    public static async Task QaGenerateAndAcquire(double[] left, double[] right)
    {
        // The DAC range follows the output level: set the generator to the peak of the buffers
        await SetGenerator(1000, 20 * Math.Log10(left.Concat(right).Max(v => Math.Abs(v)) / Math.Sqrt(2)), true);

        // The generator level above is the peak as an RMS sine. For example, a 1.0 V peak gives
        // 20·log10(1/√2) ≈ -3.01 dBV. If both buffers are empty, Max throws before any request is
        // sent.
        var body = new Dictionary<string, string>
        {
            { "First", Convert.ToBase64String(GetBytes(left)) },
            { "Second", Convert.ToBase64String(GetBytes(right)) }
        };

        await AnalyzerPOST("Acquisition", JsonSerializer.Serialize(body));
    }

    /// <summary>
    /// Linear spectra of the last acquisition, BinSize in Hz
    /// </summary>
    public static async Task<ChannelData> QaGetFrequencyData()
    {
        return await AnalyzerGETData("Data/Frequency/Input");
    }

    /// <summary>
    /// Time data of the last acquisition in volts, BinSize in seconds
    /// </summary>
    public static async Task<ChannelData> QaGetTimeData()
    {
        return await AnalyzerGETData("Data/Time/Input");
    }

    private static async Task AnalyzerPUT(string path)
    {
        // PUT carries all its parameters in the path, so the body is empty.
        var dataContent = new StringContent("", Encoding.UTF8, "application/json");

        using HttpResponseMessage response = await httpClient.PutAsync(path, dataContent);

        response.EnsureSuccessStatusCode();
    }

    private static async Task AnalyzerPOST(string path, string json)
    {
        var dataContent = new StringContent(json, Encoding.UTF8, "application/json");

        using HttpResponseMessage response = await httpClient.PostAsync(path, dataContent);

        response.EnsureSuccessStatusCode();
    }

    private static async Task<Dictionary<string, string>> AnalyzerGET(string path)
    {
        // Only the JSON Accept header is sent from now on, including on later PUT and POST calls.
        httpClient.DefaultRequestHeaders.Clear();
        httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

        using HttpResponseMessage response = await httpClient.GetAsync(path);

        response.EnsureSuccessStatusCode();

        // The response must be a flat JSON object whose values are all strings. Numeric JSON
        // values fail to deserialize into this dictionary.
        return JsonSerializer.Deserialize<Dictionary<string, string>>(await response.Content.ReadAsStringAsync());
    }

    private static async Task<MeasurementResult> AnalyzerGETResult(string path)
    {
        var o = await AnalyzerGET(path);

        // A missing "Left" or "Right" key throws KeyNotFoundException.
        return new MeasurementResult { Left = Convert.ToDouble(o["Left"]), Right = Convert.ToDouble(o["Right"]) };
    }

    private static async Task<ChannelData> AnalyzerGETData(string path)
    {
        var o = await AnalyzerGET(path);

        // "Dx" is the spacing between values: Hz for frequency data, seconds for time data.
        return new ChannelData { Left = GetDoubles(o["Left"]), Right = GetDoubles(o["Right"]), BinSize = Convert.ToDouble(o["Dx"]) };
    }

    private static byte[] GetBytes(double[] vals)
    {
        // Each double takes 8 bytes in the machine's byte order. For example, 1024 samples give
        // 8192 bytes, about 10924 Base64 characters.
        var result = new byte[vals.Length * sizeof(double)];
        Buffer.BlockCopy(vals, 0, result, 0, result.Length);
        return result;
    }

    private static double[] GetDoubles(string mime64)
    {
        byte[] bytes = Convert.FromBase64String(mime64);
        // The decoded length must be a multiple of 8, since BlockCopy copies every byte and throws
        // if the array is too short.
        double[] data = new double[bytes.Length / sizeof(double)];
        Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
        return data;
    }
}
