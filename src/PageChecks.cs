using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Automatic output and input checks
/// </summary>
internal static class PageChecks
{
    /// <summary>
    /// Automatically runs the output and input checks
    /// </summary>
    /// <returns></returns>
    public static async Task<bool> RunChecksAsync(string serial)
    {
        // The log is written once at the end, so a check that throws leaves nothing in the file.
        StringBuilder s = new StringBuilder();
        // A failure is recorded rather than returned at once, so every check still runs and is
        // logged.
        bool failed = false;

        // Start from the default settings
        await Analyzer.ResetSettings("");

        // Frequency and amplitude axes
        await Analyzer.SetFrequencyAxis(10, 21000);
        await Analyzer.SetAmplitudeAxis(-150, 30);

        // Status
        if (!await CheckStatusAsync(s, serial)) failed = true;

        // Levels
        if (!await CheckLevelAsync(s, serial, 1000, -12, 0, -0.05, 0.05)) failed = true;
        // Levels rise in 6-unit steps with the input range 12 above them. The last two steps keep
        // amplitude 17 while the range moves to 30 and then 36.
        if (!await CheckLevelAsync(s, serial, 1000, -6, 6, -0.05, 0.05)) failed = true;
        if (!await CheckLevelAsync(s, serial, 1000, 0, 12, -0.05, 0.05)) failed = true;
        if (!await CheckLevelAsync(s, serial, 1000, 6, 18, -0.05, 0.05)) failed = true;
        if (!await CheckLevelAsync(s, serial, 1000, 12, 24, -0.05, 0.05)) failed = true;
        if (!await CheckLevelAsync(s, serial, 1000, 17, 30, -0.05, 0.05)) failed = true;
        if (!await CheckLevelAsync(s, serial, 1000, 17, 36, -0.05, 0.05)) failed = true;

        // Flatness
        if (!await CheckLevelAsync(s, serial, 100, 12, 24, -0.1, 0.1)) failed = true;
        // Flatness limits widen and become asymmetric as frequency rises; 20 kHz accepts -0.3 to
        // 0.15.
        if (!await CheckLevelAsync(s, serial, 10000, 12, 24, -0.1, 0.15)) failed = true;
        if (!await CheckLevelAsync(s, serial, 20000, 12, 24, -0.3, 0.15)) failed = true;

        // THD
        if (!await CheckThdAsync(s, serial, 1000, 17, -130, -100)) failed = true;
        // CheckThdAsync sets the input range 18 above the amplitude, so -2 uses 16 and 17 uses 35.
        if (!await CheckThdAsync(s, serial, 1000, -2, -130, -110)) failed = true;
        if (!await CheckThdAsync(s, serial, 100, -2, -130, -105)) failed = true;
        if (!await CheckThdAsync(s, serial, 6000, -2, -130, -110)) failed = true;

        // Noise
        if (!await CheckNoiseAsync(s, serial, 20, 20000, -130, -109)) failed = true;

        // Save to the log
        File.AppendAllText(Path.Combine(AppDefaults.ExportFolder, Strings.Get(14786)), s.ToString());

        // Done, turn on the generator
        await Analyzer.SetGenerator(1000, 0, true);

        // This is true only when every check passed.
        return !failed;
    }

    /// <summary>
    /// Save calibrated time
    /// </summary>
    /// <returns></returns>
    private static string CalTime()
    {
        // Local time is formatted with the current culture, so log timestamps depend on machine
        // settings.
        DateTime dt = DateTime.Now;
        return dt.ToShortDateString() + " " + dt.ToShortTimeString();
    }

    /// <summary>
    /// Writes the current status to the log
    /// </summary>
    /// <param name="log"></param>
    /// <param name="serial"></param>
    /// <returns></returns>
    private static async Task<bool> CheckStatusAsync(StringBuilder log, string serial)
    {
        int passed = 0;

        if (AppState.IsRecording)
        {
            passed++;
            log.AppendLine(CalTime() + Strings.Get(14846) + serial + Strings.Get(14843));
        }
        else
        {
            log.AppendLine(CalTime() + Strings.Get(14846) + serial + Strings.Get(14751));
        }

        if (AppState.IsCalibrated)
        {
            passed++;
            log.AppendLine(CalTime() + Strings.Get(14846) + serial + Strings.Get(14780));
        }
        else
        {
            log.AppendLine(CalTime() + Strings.Get(14846) + serial + Strings.Get(9809));
        }

        // The check needs both conditions. It contains no await and runs synchronously.
        return passed == 2;
    }

    /// <summary>
    /// Runs the acquisition and checks the measured level
    /// </summary>
    /// <param name="log"></param>
    /// <param name="serial"></param>
    /// <param name="frequency"></param>
    /// <param name="amplitude"></param>
    /// <param name="inputRange"></param>
    /// <param name="minBand"></param>
    /// <param name="maxBand"></param>
    /// <returns></returns>
    private static async Task<bool> CheckLevelAsync(StringBuilder log, string serial, double frequency, int amplitude, int inputRange, double minBand, double maxBand)
    {
        await Analyzer.SetFftSize(8192u);
        await Analyzer.SetInput(inputRange, false);
        // The FFT size and input range are set before the generator starts, and the acquisition
        // comes last.
        await Analyzer.SetGenerator(frequency, amplitude, true);
        await Analyzer.Acquire();

        Analyzer.MeasurementResult p = await Analyzer.MeasureRms(20, 20000);

        // Offset level to match
        p.Left -= amplitude;
        // Subtracting the generator level turns the reading into a deviation, e.g. -6.02 at
        // amplitude -6 becomes -0.02 and passes ±0.05.
        p.Right -= amplitude;

        bool result = InRange(p, minBand, maxBand);

        String sresult = result ? "PASS" : "FAIL";

        log.AppendLine(String.Format(Strings.Get(9849), CalTime(), serial, frequency, amplitude, inputRange, minBand, maxBand, p.Left, p.Right, sresult));

        return result;
    }

    /// <summary>
    /// Runs the acquisition and checks the distortion
    /// </summary>
    /// <param name="log"></param>
    /// <param name="serial"></param>
    /// <param name="frequency"></param>
    /// <param name="amplitude"></param>
    /// <param name="minBand"></param>
    /// <param name="maxBand"></param>
    /// <returns></returns>
    private static async Task<bool> CheckThdAsync(StringBuilder log, string serial, double frequency, int amplitude, double minBand, double maxBand)
    {
        // A larger FFT is used for distortion than for level (8192) or noise (16384).
        await Analyzer.SetFftSize(65536u);
        await Analyzer.SetInput(amplitude + 18, true);
        await Analyzer.SetGenerator(frequency, amplitude, true);
        await Analyzer.Acquire();

        Analyzer.MeasurementResult p = await Analyzer.MeasureThd(frequency, 20000);

        bool result = InRange(p, minBand, maxBand);

        String sresult = result ? "PASS" : "FAIL";

        log.AppendLine(String.Format(Strings.Get(9955), CalTime(), serial, frequency, amplitude, minBand, maxBand, p.Left, p.Right, sresult));

        return result;
    }

    /// <summary>
    /// Runs the acquisition with the generator off and checks the noise
    /// </summary>
    /// <param name="log"></param>
    /// <param name="serial"></param>
    /// <param name="startFreq"></param>
    /// <param name="stopFreq"></param>
    /// <param name="minBand"></param>
    /// <param name="maxBand"></param>
    /// <returns></returns>
    private static async Task<bool> CheckNoiseAsync(StringBuilder log, string serial, double startFreq, double stopFreq, double minBand, double maxBand)
    {
        await Analyzer.SetFftSize(16384u);
        await Analyzer.SetInput(0, false);
        // The false argument keeps the generator off, so only the noise floor is acquired.
        await Analyzer.SetGenerator(1000, -100, false);
        await Analyzer.Acquire();

        Analyzer.MeasurementResult p = await Analyzer.MeasureNoise(startFreq, stopFreq);

        bool result = InRange(p, minBand, maxBand);

        String sresult = result ? "PASS" : "FAIL";

        log.AppendLine(String.Format(Strings.Get(10110), CalTime(), serial, startFreq, stopFreq, minBand, maxBand, p.Left, p.Right, sresult));

        return result;
    }

    /// <summary>
    /// Both channels must lie between the limits
    /// </summary>
    private static bool InRange(Analyzer.MeasurementResult p, double min, double max)
    {
        // The bounds are strict, so a reading exactly on a limit fails, and so does NaN.
        return (p.Left > min) && (p.Left < max) && (p.Right > min) && (p.Right < max);
    }
}
