/*
 * Public fields with defaults hold the values of a settings object, each tagged with an Autobuild
 * attribute giving display text, an Index and, for numeric fields, MinValue and MaxValue limits.
 * Index values rise with field order but leave gaps, and two spacer fields at Index 25 and 33 sit
 * between the frequency, load and plotting groups.
 */
using System;

namespace RalleTra.TestPlugins.PwrOutputImpedance
{
    public class Settings
    {
        /// <summary>
        /// The empty default is allowed by FileNameCanBeEmpty.
        /// </summary>
        [Autobuild(FileNameCanBeEmpty = true, DisplayText = "RalleTra Settings File to Load", IsFileName = true, Index = 0)]
        public string SettingsFileName = "";

        [Autobuild(DisplayText = "Units", Index = 1)]
        public ConversionSetting Units = new ConversionSetting();

        [Autobuild(DisplayText = "Output Level []", Index = 3, MinValue = -100, MaxValue = 18, FormatString = "0")]
        public double OutputLevel = -10;

        [Autobuild(DisplayText = "Start Frequency (Hz)", Index = 9, MinValue = 1, MaxValue = 95000)]
        public double StartFreqHz = 20;

        /// <summary>
        /// MustBeGreaterThanIndex = 9 ties this to StartFreqHz at Index 9; the defaults of 20 and
        /// 20000 satisfy it.
        /// </summary>
        [Autobuild(DisplayText = "Stop Frequency (Hz)", Index = 11, MinValue = 1, MaxValue = 95000, MustBeGreaterThanIndex = 9)]
        public double StopFreqHz = 20000;

        [Autobuild(DisplayText = "Hz per Step", Index = 12, MinValue = 1, MaxValue = 10000)]
        public double HzPerStep = 500;

        [Autobuild(DisplayText = "Log Step", Index = 15)]
        public bool UsePointsPerOctave = true;

        [Autobuild(DisplayText = "Points Per Octave", Index = 17, MinValue = 1, MaxValue = 20)]
        public int PointsPerOctave = 3;

        [Autobuild(Index = 25)]
        public AutoBuildSpacer LoadSpacer = new AutoBuildSpacer();


        [Autobuild(DisplayText = "Load Impedance First Pass (ohms)", Index = 30, MinValue = 0.1, MaxValue = 1000)]
        public double LoadImpedanceFirstPass = 8;

        [Autobuild(DisplayText = "Load Impedance Second Pass (ohms)", Index = 31, MinValue = 0.1, MaxValue = 1000)]
        public double LoadImpedanceSecondPass = 4;

        [Autobuild(Index = 33)]
        public AutoBuildSpacer SeriesSpacer = new AutoBuildSpacer();

        [Autobuild(DisplayText = "Plot Right Channel", Index = 34)]
        public bool PlotRight = false;

        [Autobuild(DisplayText = "Series Name", Index = 36, MaxLength = 64)]
        public string SeriesName = "";

        /// <summary>
        /// Hidden entry; its default of 2 matches the two load impedance passes above.
        /// </summary>
        [Autobuild(Index = 40, Hide = true)]
        public int Iterations = 2;
    }
}
