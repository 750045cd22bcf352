/*
 * Calibrates the analyzer in two phases, keeps the corrections in four static dictionaries, checks
 * them against fixed windows and persists them as JSON files. RunCalibrationAsync clears the
 * dictionaries and first steps through every input range in AppState.Engine.AllBins with a fixed
 * 1000 generator setting. It then steps through every level in GainSteps at one fixed input range.
 * At each step it stores an expected-minus-measured delta per channel. The results are saved only
 * when ValidateResults accepts all four dictionaries. LoadAllResults reads the same file names
 * back and replaces the dictionary instances, so code holding an older reference keeps the old
 * data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

internal static class CalibrationRunner
{
    /// <summary>
    /// Keyed by input range from AllBins and holding the left-channel delta of the first phase; the
    /// Y dictionary below holds the right channel.
    /// </summary>
    public static Dictionary<int, double> FirstPhaseXDeltas = new Dictionary<int, double>();
    public static Dictionary<int, double> FirstPhaseYDeltas = new Dictionary<int, double>();
    /// <summary>
    /// Keyed by AppState.Engine.GetOutputRange() at each gain step; the values are generator level
    /// minus measured level.
    /// </summary>
    public static Dictionary<int, double> SecondPhaseXDeltas = new Dictionary<int, double>();
    public static Dictionary<int, double> SecondPhaseYDeltas = new Dictionary<int, double>();

    /// <summary>
    /// Empties the existing instances instead of allocating new ones, so every outside reference
    /// sees the cleared state.
    /// </summary>
    public static void ClearAll()
    {
        FirstPhaseXDeltas.Clear();
        FirstPhaseYDeltas.Clear();
        SecondPhaseXDeltas.Clear();
        SecondPhaseYDeltas.Clear();
    }

    /// <summary>
    /// Returns false only when validation fails; exceptions from the analyzer calls propagate to
    /// the caller with the dictionaries partly filled.
    /// </summary>
    public static async Task<bool> RunCalibrationAsync(double expectedDBVLeft, double expectedDBVRight)
    {
        // Required before the loops because Dictionary.Add throws on a key left over from an
        // earlier run.
        ClearAll();
        await AcquisitionController.StopPlaybackAsync();

        // First-phase generator level, also added into every first-phase delta.
        double dbv = -5;
        await Analyzer.ResetSettings("");
        await Analyzer.SetFftSize(8192u);
        await Analyzer.SetGenerator(1000, dbv, true);

        for (int i = 0; i < AppState.Engine.AllBins.Length; i++)
        {
            Log2.LogLine("Frequency: " + AppState.Engine.AllBins[i].ToString());
            await Analyzer.SetInputRange(AppState.Engine.AllBins[i], false);
            await Analyzer.DoAcquisition();
            Analyzer.MeasurementResult measured = await Analyzer.MeasureLevel(900, 1100);
            Log2.LogLine("Measured (L: " + measured.Left.ToString("F3") + ", R: " + measured.Right.ToString("F3") + ")");
            // Delta = dbv + expected − measured, e.g. expectedDBVLeft 0.5 and measured −4.2 give
            // −5 + 0.5 + 4.2 = −0.3.
            FirstPhaseXDeltas.Add(AppState.Engine.AllBins[i], dbv + expectedDBVLeft - measured.Left);
            FirstPhaseYDeltas.Add(AppState.Engine.AllBins[i], dbv + expectedDBVRight - measured.Right);
            Log2.LogLine("Delta (L: " + FirstPhaseXDeltas[AppState.Engine.AllBins[i]].ToString("F3") + ", R: " + FirstPhaseYDeltas[AppState.Engine.AllBins[i]].ToString("F3") + ")");
        }

        // Second phase measures every gain step through input range 6.
        await Analyzer.SetInputRange(6, false);
        int gainOffset = 18;
        for (int i = 0; i < AppState.Engine.GainSteps.Length; i++)
        {
            // E.g. a gain step of 10 drives the generator at 10 − 18 = −8.
            double level = AppState.Engine.GainSteps[i] - gainOffset;
            Log2.LogLine("Amplitude: " + AppState.Engine.GainSteps[i].ToString());
            await Analyzer.SetGenerator(1000, level, true);
            await Analyzer.DoAcquisition();
            Analyzer.MeasurementResult measured = await Analyzer.MeasureLevel(900, 1100);
            Log2.LogLine("Measured (L: " + measured.Left.ToString("F3") + ", R: " + measured.Right.ToString("F3") + ")");
            // Dictionary.Add throws if GetOutputRange returns a key already stored in this run.
            SecondPhaseXDeltas.Add(AppState.Engine.GetOutputRange(), level - measured.Left);
            SecondPhaseYDeltas.Add(AppState.Engine.GetOutputRange(), level - measured.Right);
        }

        string result;
        // On failure nothing is saved, so files from an earlier successful run stay in place; the
        // message box blocks until dismissed.
        if (!ValidateResults(out result))
        {
            MessageBox.Show("Calibration failed! Reason: " + result);
            return false;
        }

        SaveAllResults();
        return true;
    }

    /// <summary>
    /// A failing check overwrites result, so only the label of the last failing check is reported.
    /// </summary>
    private static bool ValidateResults(out string result)
    {
        result = "";
        // The first-phase window is 8.5 to 8.9 and the second-phase window is −0.45 to −0.05, both
        // inclusive.
        double testStart = 8.5;
        double testEnd = 8.9;
        double lowerLimitDBV = -0.45;
        double uperLimitDBV = -0.05;

        if (!ValidateEquations(FirstPhaseXDeltas, testStart, testEnd))
            result = "Compensation CAL_FREQS_VPEAK:";
        if (!ValidateEquations(FirstPhaseYDeltas, testStart, testEnd))
            result = "Compensation VERIFY_FREQS_VPEAK_RIGTH:";
        if (!ValidateEquations(SecondPhaseXDeltas, lowerLimitDBV, uperLimitDBV))
            result = "Compensation VERIFY_FREQS_VPEAK_LEFT:";
        if (!ValidateEquations(SecondPhaseYDeltas, lowerLimitDBV, uperLimitDBV))
            result = "Compensation VERIFY_THD_DBV:";

        return result == "";
    }

    /// <summary>
    /// Returns true for an empty dictionary, so a sweep with no steps passes validation.
    /// </summary>
    private static bool ValidateEquations(Dictionary<int, double> dict, double start, double end)
    {
        foreach (KeyValuePair<int, double> kvp in dict)
        {
            if (kvp.Value < start || kvp.Value > end)
                return false;
        }
        return true;
    }

    public static void SendCommand(uint left_chan, uint right_chan)
    {
        // Passes the fixed value 99 together with both channel values.
        FlashCalibration.WriteCalibration(99, left_chan, right_chan);
    }

    /// <summary>
    /// The names are relative paths resolved against the current working directory; the
    /// name-to-dictionary pairing must match LoadAllResults.
    /// </summary>
    public static void SaveAllResults()
    {
        SaveDictionary("CAL_FREQS_VPEAK", FirstPhaseXDeltas);
        SaveDictionary("VERIFY_FREQS_VPEAK_LEFT", FirstPhaseYDeltas);
        SaveDictionary("VERIFY_THD_FREQS_DBV_LEFT", SecondPhaseXDeltas);
        SaveDictionary("VERIFY_FREQS_VPEAK_RIGTH", SecondPhaseYDeltas);
    }

    public static bool TryLoadCalibration()
    {
        // Any exception is logged and turned into a false result.
        try
        {
            FlashCalibration.LoadCalibration();
            Log2.LogLine("Calibration loaded from the analyzer.");
            return true;
        }
        catch (Exception e)
        {
            Log2.LogLine("Loading calibration from the analyzer failed: " + e.Message);
        }
        return false;
    }

    /// <summary>
    /// A missing or unreadable file yields an empty dictionary from LoadDictionary, so the outer
    /// catch sees little; assignments made before an exception remain.
    /// </summary>
    public static void LoadAllResults()
    {
        try
        {
            FirstPhaseXDeltas = LoadDictionary<int, double>("CAL_FREQS_VPEAK");
            FirstPhaseYDeltas = LoadDictionary<int, double>("VERIFY_FREQS_VPEAK_LEFT");
            SecondPhaseXDeltas = LoadDictionary<int, double>("VERIFY_THD_FREQS_DBV_LEFT");
            SecondPhaseYDeltas = LoadDictionary<int, double>("VERIFY_FREQS_VPEAK_RIGTH");
        }
        catch (Exception ex)
        {
            Log2.WriteLineAt(LogLevel.Error, "Error loading Compensation Data equations: " + ex.Message, ConsoleColor.White);
        }
    }

    public static void SaveDictionary<TKey, TValue>(string filePath, Dictionary<TKey, TValue> myDictionary)
    {
        try
        {
            // FileMode.Create truncates an existing file; errors are only written to the console,
            // so the caller cannot detect a failed save.
            using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            using (StreamWriter writer = new StreamWriter(fileStream))
            {
                writer.Write(JsonSerializer.Serialize(myDictionary));
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    public static Dictionary<TKey, TValue> LoadDictionary<TKey, TValue>(string filePath)
    {
        Dictionary<TKey, TValue> loadedDictionary = new Dictionary<TKey, TValue>();
        if (File.Exists(filePath))
        {
            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                using (StreamReader reader = new StreamReader(fileStream))
                {
                    // A JSON literal null deserializes to null and is replaced by an empty
                    // dictionary.
                    loadedDictionary = JsonSerializer.Deserialize<Dictionary<TKey, TValue>>(reader.ReadToEnd()) ?? new Dictionary<TKey, TValue>();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        return loadedDictionary;
    }

    /// <summary>
    /// Returns defaultValue when the key is absent instead of throwing KeyNotFoundException.
    /// </summary>
    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
    {
        return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
    }
}
