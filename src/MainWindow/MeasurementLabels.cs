/*
 * Keeps a two-way map between each RalleTra.Measurements value and a display label taken from
 * Strings.Get, built once in the static constructor. The forward map is rebuilt in label order, so
 * Count, GetLabelAt and ReadLabelAt expose the labels by position, while ToLabel and FromLabel
 * translate in either direction. The remaining predicates ignore the labels and test the
 * uppercased enum member name for substrings that also come from Strings.Get.
 */
using System.Collections.Generic;
using System.Linq;

internal static class MeasurementLabels
{
    /// <summary>
    /// Measurement to label. GetLabelAt and ReadLabelAt index into this dictionary's enumeration,
    /// which the constructor rebuilds from the label-sorted sequence.
    /// </summary>
    private static Dictionary<RalleTra.Measurements, string> labelsByMeasurement;

    /// <summary>
    /// Label to measurement, derived from the sorted forward map. Two measurements with the same
    /// label text would make ToDictionary throw during type initialization.
    /// </summary>
    private static Dictionary<string, RalleTra.Measurements> measurementsByLabel;

    static MeasurementLabels()
    {
        MeasurementLabels.labelsByMeasurement = new Dictionary<RalleTra.Measurements, string>();
        MeasurementLabels.measurementsByLabel = new Dictionary<string, RalleTra.Measurements>();
        // Add throws on a repeated enum key, so each measurement can be registered only once.
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LThdDb, Strings.Get(58986));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RThdDb, Strings.Get(58908));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LThdPct, Strings.Get(58886));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RThdPct, Strings.Get(58895));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LThdnDb, Strings.Get(58928));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RThdnDb, Strings.Get(58916));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LThdnPct, Strings.Get(58920));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RThdnPct, Strings.Get(59091));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LPeakVrms, Strings.Get(59078));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RPeakVrms, Strings.Get(59083));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LPeakDbv, Strings.Get(59128));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RPeakDbv, Strings.Get(59116));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LRmsDbv, Strings.Get(59024));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RRmsDbv, Strings.Get(59035));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LRmsDbu, Strings.Get(59022));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RRmsDbu, Strings.Get(59057));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LRmsDbr, Strings.Get(59044));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RRmsDbr, Strings.Get(59055));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LSnrDb, Strings.Get(59218));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RSnrDb, Strings.Get(59204));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LNoiseMDist, Strings.Get(59214));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RNoiseMDist, Strings.Get(59249));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LGainDb, Strings.Get(59236));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RGainDb, Strings.Get(59247));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LPwrWatts, Strings.Get(59154));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RPwrWatts, Strings.Get(59143));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysFft, Strings.Get(59188));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysGen1, Strings.Get(59196));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysGen2, Strings.Get(59173));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysGenExpoChirp, Strings.Get(59182));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysGenMultitone, Strings.Get(59344));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysGenWhiteNoise, Strings.Get(59354));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysResolution, Strings.Get(59340));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.Averages, Strings.Get(59379));
        // OrderBy compares the label strings with the default string comparer. The result replaces
        // the insertion-ordered map, so positions follow label text rather than enum order.
        MeasurementLabels.labelsByMeasurement = MeasurementLabels.labelsByMeasurement.OrderBy((KeyValuePair <RalleTra.Measurements, string> pair) => pair.Value).ToDictionary((KeyValuePair <RalleTra.Measurements, string> pair) => pair.Key, (KeyValuePair <RalleTra.Measurements, string> pair) => pair.Value);
        // Built after the sort so both maps hold the same 34 entries.
        MeasurementLabels.measurementsByLabel = MeasurementLabels.labelsByMeasurement.ToDictionary((KeyValuePair <RalleTra.Measurements, string> pair) => pair.Value, (KeyValuePair <RalleTra.Measurements, string> pair) => pair.Key);
    }

    /// <summary>
    /// Exact-match lookup with default string equality. A label that differs only in case, or is
    /// not registered, throws KeyNotFoundException.
    /// </summary>
    public static RalleTra.Measurements FromLabel(string label)
    {
        return MeasurementLabels.measurementsByLabel[label];
    }

    /// <summary>
    /// Throws KeyNotFoundException for any enum value not added in the static constructor.
    /// </summary>
    public static string ToLabel(RalleTra.Measurements measurement)
    {
        return MeasurementLabels.labelsByMeasurement[measurement];
    }

    /// <summary>
    /// LINQ Count over the forward map; this is the valid upper bound, exclusive, for GetLabelAt.
    /// </summary>
    public static int Count()
    {
        return MeasurementLabels.labelsByMeasurement.Count <KeyValuePair <RalleTra.Measurements, string> >();
    }

    /// <summary>
    /// ElementAt walks the enumeration up to index and throws ArgumentOutOfRangeException when
    /// index is below 0 or not below Count().
    /// </summary>
    public static string GetLabelAt(int index)
    {
        return MeasurementLabels.labelsByMeasurement.ElementAt <KeyValuePair <RalleTra.Measurements, string> >(index).Value;
    }

    /// <summary>
    /// Same lookup as GetLabelAt and returns the same label for the same index.
    /// </summary>
    public static string ReadLabelAt(int index)
    {
        return MeasurementLabels.labelsByMeasurement.ElementAt <KeyValuePair <RalleTra.Measurements, string> >(index).Value;
    }

    /// <summary>
    /// Tests the enum member name, not its label, so localized label text does not affect the
    /// result. Strings.Get(12141) must be uppercase to ever match the ToUpper result.
    /// </summary>
    public static bool NameContainsFirstTerm(RalleTra.Measurements measurement)
    {
        if (measurement.ToString().ToUpper().Contains(Strings.Get(12141)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Order matters here: the check against Strings.Get(59360) runs first, so a name containing
    /// both substrings returns false even though it also matches the second term.
    /// </summary>
    public static bool IsSecondTermOnly(RalleTra.Measurements measurement)
    {
        string text = measurement.ToString();
        if (text.ToUpper().Contains(Strings.Get(59360)))
        {
            return false;
        }
        if (text.ToUpper().Contains(Strings.Get(12137)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same test as the first step of IsSecondTermOnly, exposed on its own.
    /// </summary>
    public static bool NameContainsExcludedTerm(RalleTra.Measurements measurement)
    {
        if (measurement.ToString().ToUpper().Contains(Strings.Get(59360)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uppercases the enum name and checks it for Strings.Get(12051), as the other predicates do
    /// with their own terms.
    /// </summary>
    public static bool NameContainsThirdTerm(RalleTra.Measurements measurement)
    {
        if (measurement.ToString().ToUpper().Contains(Strings.Get(12051)))
        {
            return true;
        }
        return false;
    }
}
