using System.Collections.Generic;
using System.Linq;

internal static class MeasurementLabels
{
    private static Dictionary<RalleTra.Measurements, string> labelsByMeasurement;

    private static Dictionary<string, RalleTra.Measurements> measurementsByLabel;

    static MeasurementLabels()
    {
        MeasurementLabels.labelsByMeasurement = new Dictionary<RalleTra.Measurements, string>();
        MeasurementLabels.measurementsByLabel = new Dictionary<string, RalleTra.Measurements>();
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LThdDb, Strings.dhm(58986));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RThdDb, Strings.dhm(58908));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LThdPct, Strings.dhm(58886));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RThdPct, Strings.dhm(58895));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LThdnDb, Strings.dhm(58928));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RThdnDb, Strings.dhm(58916));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LThdnPct, Strings.dhm(58920));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RThdnPct, Strings.dhm(59091));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LPeakVrms, Strings.dhm(59078));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RPeakVrms, Strings.dhm(59083));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LPeakDbv, Strings.dhm(59128));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RPeakDbv, Strings.dhm(59116));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LRmsDbv, Strings.dhm(59024));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RRmsDbv, Strings.dhm(59035));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LRmsDbu, Strings.dhm(59022));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RRmsDbu, Strings.dhm(59057));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LRmsDbr, Strings.dhm(59044));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RRmsDbr, Strings.dhm(59055));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LSnrDb, Strings.dhm(59218));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RSnrDb, Strings.dhm(59204));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LNoiseMDist, Strings.dhm(59214));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RNoiseMDist, Strings.dhm(59249));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LGainDb, Strings.dhm(59236));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RGainDb, Strings.dhm(59247));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.LPwrWatts, Strings.dhm(59154));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.RPwrWatts, Strings.dhm(59143));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysFft, Strings.dhm(59188));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysGen1, Strings.dhm(59196));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysGen2, Strings.dhm(59173));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysGenExpoChirp, Strings.dhm(59182));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysGenMultitone, Strings.dhm(59344));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysGenWhiteNoise, Strings.dhm(59354));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.SysResolution, Strings.dhm(59340));
        MeasurementLabels.labelsByMeasurement.Add(RalleTra.Measurements.Averages, Strings.dhm(59379));
        MeasurementLabels.labelsByMeasurement = MeasurementLabels.labelsByMeasurement.OrderBy((KeyValuePair <RalleTra.Measurements, string> pair) => pair.Value).ToDictionary((KeyValuePair <RalleTra.Measurements, string> pair) => pair.Key, (KeyValuePair <RalleTra.Measurements, string> pair) => pair.Value);
        MeasurementLabels.measurementsByLabel = MeasurementLabels.labelsByMeasurement.ToDictionary((KeyValuePair <RalleTra.Measurements, string> pair) => pair.Value, (KeyValuePair <RalleTra.Measurements, string> pair) => pair.Key);
    }

    public static RalleTra.Measurements FromLabel(string label)
    {
        return MeasurementLabels.measurementsByLabel[label];
    }

    public static string ToLabel(RalleTra.Measurements measurement)
    {
        return MeasurementLabels.labelsByMeasurement[measurement];
    }

    public static int Count()
    {
        return MeasurementLabels.labelsByMeasurement.Count <KeyValuePair <RalleTra.Measurements, string> >();
    }

    public static string GetLabelAt(int index)
    {
        return MeasurementLabels.labelsByMeasurement.ElementAt <KeyValuePair <RalleTra.Measurements, string> >(index).Value;
    }

    public static string ReadLabelAt(int index)
    {
        return MeasurementLabels.labelsByMeasurement.ElementAt <KeyValuePair <RalleTra.Measurements, string> >(index).Value;
    }

    public static bool NameContainsFirstTerm(RalleTra.Measurements measurement)
    {
        if (measurement.ToString().ToUpper().Contains(Strings.dhm(12141)))
        {
            return true;
        }
        return false;
    }

    public static bool IsSecondTermOnly(RalleTra.Measurements measurement)
    {
        string text = measurement.ToString();
        if (text.ToUpper().Contains(Strings.dhm(59360)))
        {
            return false;
        }
        if (text.ToUpper().Contains(Strings.dhm(12137)))
        {
            return true;
        }
        return false;
    }

    public static bool NameContainsExcludedTerm(RalleTra.Measurements measurement)
    {
        if (measurement.ToString().ToUpper().Contains(Strings.dhm(59360)))
        {
            return true;
        }
        return false;
    }

    public static bool NameContainsThirdTerm(RalleTra.Measurements measurement)
    {
        if (measurement.ToString().ToUpper().Contains(Strings.dhm(12051)))
        {
            return true;
        }
        return false;
    }
}
