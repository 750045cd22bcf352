using System;
using System.Windows.Forms;
using RalleTra.TestPlugins.PlotLib;
using ZedGraph;
using System.Text.Json;
using System.Net.Http;

namespace RalleTra.TestPlugins.PwrThdVersusPower
{
    /// <summary>
    /// Autobuild Index values are referenced by other attributes: Stop Level's
    /// MustBeGreaterThanOrEqualIndex = 3 points at Start Level, so renumbering Index 3 must update
    /// that reference too. Stop Level has no initializer and so starts at 0, which is within
    /// -100..18 and not below the -10 start default.
    /// </summary>
    public class Settings
    {
        // serializable settings item that allows the user to browse to a RalleTra settings file
        [Autobuild(Index = 0, DisplayText = "RalleTra Settings File to Load", IsFileName = true, FileNameCanBeEmpty = true)]
        public string SettingsFileName = "";

        // serializable setting which allows the user to specify dBr or dBV.....
        [Autobuild(Index = 1, DisplayText = "Units")]
        public ConversionSetting Units = new ConversionSetting();

        // serializable setting object that contains a true/false option
        [Autobuild(Index = 2, DisplayText = "Measure THD+N instead of THD")]
        public bool IsTHDpN = true;

        // float setting with minimum and maximum bounds
        [Autobuild(Index = 3, DisplayText = "Start Level []", MinValue = -100, MaxValue = 18, FormatString = "0")]
        public double StartLeveDbv = -10;

        // same bounds as before, must not be below the start level - unit aware!
        [Autobuild(Index = 4, DisplayText = "Stop Level []", MinValue = -100, MaxValue = 18, FormatString = "0", MustBeGreaterThanOrEqualIndex = 3)]
        public double StopLevelDbv;

        // float setting with minimum and maximum bounds
        [Autobuild(Index = 6, DisplayText = "Increment (dB)", MinValue = 1, MaxValue = 20)]
        public double IncLevel = 2;


        // float setting with minimum and maximum bounds
        [Autobuild(Index = 7, DisplayText = "Test Frequency (Hz)", MinValue = 1, MaxValue = 20000)]
        public double TestFrequency = 1000;

        // allows the user to specify the load impedance in ohms
        [Autobuild(Index = 8, DisplayText = "Load Impedance (ohms)", MinValue = 0.1, MaxValue = 32)]
        public double LoadImpedance = 8;

        // toggle whether the input range will be autoset or not
        [Autobuild(Index = 9, DisplayText = "Autoset Input Range")]
        public bool AutosetInputRange = true;

        // allows the user to specify the level to be added to the input measurement is the input range is autoset
        [Autobuild(Index = 10, DisplayText = "Input Level Range Adder (dB)", MinValue = 6, MaxValue = 30)]
        public double InputLevelAdder = 18;

        // specifies the harmonic measurement stop 
        [Autobuild(Index = 18, DisplayText = "Distortion Measurement Stop (Hz)", MinValue = 1, MaxValue = 81000)]
        public double MeasurementStop = 20000;

        // specifies whether to plot the right channel data in addition to the left
        [Autobuild(Index = 20, DisplayText = "Plot Right Channel")]
        public bool PlotRight = false;

        /// <summary>
        /// Toggles whether the abort limits at Index 22 and 23 are in effect.
        /// </summary>
        [Autobuild(Index = 21, DisplayText = "Enable Early Abort")]
        public bool EnableEarlyAbort = true;

        /// <summary>
        /// Power threshold in watts, bounded 0.01 to 500, default 1 W.
        /// </summary>
        [Autobuild(Index = 22, DisplayText = "Abort Minimum Power Level (Watts)", MinValue = 0.01, MaxValue = 500)]
        public double AbortMinPower = 1.0;

        /// <summary>
        /// THD limit in dB, bounded -80 to 0; the -20 dB default equals a 10% amplitude ratio.
        /// </summary>
        [Autobuild(Index = 23, DisplayText = "Abort Maximum THD (dB)", MinValue = -80, MaxValue = 0)]
        public double AbortMaxThdDb = -20.0;

        /// <summary>
        /// Limited to 64 characters.
        /// </summary>
        [Autobuild(Index = 28, DisplayText = "Series Name", MaxLength = 64)]
        public string SeriesName = "";
    }
}
