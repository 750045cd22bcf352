/*
 * Extension methods that turn RalleTra.AmplitudeUnits values into display strings and convert
 * levels between dBV, the native unit, and the other units. DbToLinear and LinearToDb are inverses
 * for each unit they handle. Dbr depends on AppState.AppSettings.OffsetDbr, and ToDacUnits depends
 * on the current UiSettings.DacUnits, so results follow the live settings. Unhandled enum values
 * throw instead of returning a default.
 */
using System;
using RalleTra;

internal static class UnitConversion
{
    /// <summary>
    /// Get the string representation of the AmplitudeUnits enum
    /// </summary>
    /// <param name="e"></param>
    /// <returns></returns>
    public static string GetUnitLabel(this RalleTra.AmplitudeUnits e)
    {
        // Unlike GetUnitSymbol, this maps Volts to "V"; any enum value not listed throws
        // NotImplementedException.
        switch (e)
        {
            case AmplitudeUnits.Dbv:
                return "dBV";
            case AmplitudeUnits.Dbr:
                return "dBr";
            case AmplitudeUnits.Dbu:
                return "dBu";
            case AmplitudeUnits.DbvRtHz:
                return "dBV/rtHz";
            case AmplitudeUnits.Vpp:
                return "Vpp";
            case AmplitudeUnits.Vrms:
                return "Vrms";
            case AmplitudeUnits.Vp:
                return "Vp";
            case AmplitudeUnits.Volts:
                return "V";
            default:
                throw new NotImplementedException("Not yet implemented");
        }
    }

    /// <summary>
    /// Convert to the current DAC units
    /// </summary>
    /// <param name="dBV"></param>
    /// <returns></returns>
    public static double ToDacUnits(this double dBV)
    {
        // Only Dbu and Dbv DAC units are accepted; any other setting throws
        // NotImplementedException.
        switch (AppState.AppSettings.UiSettings.DacUnits)
        {
            case RalleTra.AmplitudeUnits.Dbu:
                return dBV.DbToLinear(RalleTra.AmplitudeUnits.Dbu);
            case RalleTra.AmplitudeUnits.Dbv:
                return dBV.DbToLinear(RalleTra.AmplitudeUnits.Dbv);
            default:
                throw new NotImplementedException("Not yet implemented DAC unit");

        }
    }

    /// <summary>
    /// Converts from dBV to the specified units
    /// </summary>
    public static double DbToLinear(this double dBV, RalleTra.AmplitudeUnits units)
    {
        switch (units)
        {
            case AmplitudeUnits.Dbv:
                return dBV;// Native amplitude unit
            case AmplitudeUnits.Dbr:
                // dBr is relative to the stored offset: with OffsetDbr = -10, a level of -20 dBV
                // gives -10 dBr.
                return dBV - AppState.AppSettings.OffsetDbr;
            case AmplitudeUnits.Dbu:
                // 20·log10(√0.6) ≈ -2.22 dB, so subtracting it adds about 2.22: 0 dBV becomes ≈
                // 2.22 dBu.
                return dBV - 20 * Math.Log10(QA_RMS_FROM_DBU);
            case AmplitudeUnits.Vpp:
                // Vrms is 10^(dBV/20), peak is √2 times that and peak-to-peak is twice the peak.
                // For example, 0 dBV gives 1 Vrms, ≈1.414 Vp and ≈2.828 Vpp.
                return Math.Pow(10, (dBV / 20)) * Math.Sqrt(2) * 2;
            case AmplitudeUnits.Vrms:
                return Math.Pow(10, (dBV / 20));
            case AmplitudeUnits.Vp:
                return Math.Pow(10, (dBV / 20)) * Math.Sqrt(2);
            // Volts and DbvRtHz are not converted here and throw CalibrationException.
            default:
                throw new CalibrationException("Not yet implemented");
        }
    }

    /// <summary>
    /// Converts from specified units to dBV
    /// </summary>
    public static double LinearToDb(this double amplitude, RalleTra.AmplitudeUnits Units)
    {
        switch (Units)
        {
            case AmplitudeUnits.Dbv:
                return amplitude;// Native Dbv
            case AmplitudeUnits.Dbr:
                return amplitude + AppState.AppSettings.OffsetDbr;
            case AmplitudeUnits.Dbu:
                return amplitude + 20 * Math.Log10(QA_RMS_FROM_DBU);
            case AmplitudeUnits.Vpp:
                // Divides out the 2·√2 factor before taking 20·log10. As with Math.Log10, zero
                // gives negative infinity and a negative amplitude gives NaN.
                return 20 * Math.Log10(amplitude / 2 / Math.Sqrt(2));
            case AmplitudeUnits.Vrms:
                return 20 * Math.Log10(amplitude);
            case AmplitudeUnits.Vp:
                return 20 * Math.Log10(amplitude / Math.Sqrt(2));
            default:
                throw new CalibrationException("Not yet implemented");
        }
    }

    /// <summary>
    /// Get friendly units name
    /// </summary>
    /// <param name="units"></param>
    public static string GetUnitSymbol(this RalleTra.AmplitudeUnits units)
    {
        // Returns the same strings as GetUnitLabel, except that Volts is not listed and throws
        // CalibrationException.
        switch (units)
        {
            case AmplitudeUnits.Dbv:
                return "dBV";
            case AmplitudeUnits.Dbr:
                return "dBr";
            case AmplitudeUnits.Dbu:
                return "dBu";
            case AmplitudeUnits.Vpp:
                return "Vpp";
            case AmplitudeUnits.Vrms:
                return "Vrms";
            case AmplitudeUnits.Vp:
                return "Vp";
            case AmplitudeUnits.DbvRtHz:
                return "dBV/rtHz";
            default:
                throw new CalibrationException("Not yet implemented");
        }
    }

    // dBu reference voltage (0.775 Vrms)
    private static double QA_RMS_FROM_DBU = Math.Sqrt(0.6);
}
