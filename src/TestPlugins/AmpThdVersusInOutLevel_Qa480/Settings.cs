/*
 * Defines the settings that the QA480 level sweep plugin edits, saves as XML under the temp folder
 * and reads during its run. TestPoint is the record that Configure creates for each level, Run
 * fills with the input range and result, and Graph plots.
 */
namespace RalleTra.TestPlugins.AmpThdVersusInOutLevel_Qa480
{
    public class Settings
    {
        /// <summary>
        /// A non-empty path makes Run call Analyzer.LoadSetup before measuring any point.
        /// </summary>
        [Autobuild(DisplayText = "RalleTra Settings File to Load", IsFileName = true, Index = 0, FileNameCanBeEmpty = true)]
        public string SettingsFileName = "";

        [Autobuild(Index = 1, DisplayText = "Units")]
        public ConversionSetting Units = new ConversionSetting();

        [Autobuild(Index = 2, DisplayText = "Measure THD+N instead of THD")]
        public bool IsTHDpN = true;

        [Autobuild(FormatString = "0", Index = 3, DisplayText = "Start Level []", MinValue = -57, MaxValue = 18)]
        public double StartLeveDbv = -10;

        [Autobuild(FormatString = "0", Index = 4, DisplayText = "Stop Level []", MinValue = -57, MaxValue = 18, MustBeGreaterThanOrEqualIndex = 3)]
        public double StopLevelDbv;

        /// <summary>
        /// Configure rounds this to a whole dB before stepping from start to stop inclusive. For
        /// example, start -10, stop 0 and step 2 give loop values -10, -8, ..., 0, which is six
        /// points.
        /// </summary>
        [Autobuild(Index = 6, DisplayText = "Increment (dB)", MinValue = 1, MaxValue = 20)]
        public double IncLevel = 2;

        [Autobuild(Index = 8, DisplayText = "Autoset Input Range")]
        public bool AutosetInputRange = true;

        /// <summary>
        /// Run adds this to each point's output level and rounds the sum to an int for the input
        /// range, so -10.4 + 18 = 7.6 becomes 8. The value is stored in InputLevelDbv even when
        /// AutosetInputRange is off.
        /// </summary>
        [Autobuild(Index = 10, DisplayText = "Input Level Range Adder (dB)", MinValue = -100, MaxValue = 100)]
        public double InputLevelAdder = 18;

        [Autobuild(Index = 18, DisplayText = "Distortion Measurement Stop (Hz)", MinValue = 1, MaxValue = 81000)]
        public double MeasurementStop = 20000;

        [Autobuild(Index = 20, DisplayText = "Plot Right Channel")]
        public bool PlotRight = false;

        [Autobuild(Index = 22, DisplayText = "Plot Input Level instead of Output Level")]
        public bool PlotVsInput = false;

        [Autobuild(Index = 28, DisplayText = "Series Name", MaxLength = 64)]
        public string SeriesName = "";
    }

    public class TestPoint
    {
        /// <summary>
        /// Stores the initial DBV target level for the QA480 Output Generator
        /// </summary>
        public double OutputLevelDbv;

        /// <summary>
        /// Stores the initial DBV target level for the QA480 Input Range
        /// </summary>
        public double InputLevelDbv;

        /// <summary>
        /// THD or THD+N obtained from the measurement
        /// </summary>
        internal Analyzer.MeasurementResult Measurement;
    }
}
