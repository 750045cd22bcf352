/*
 * Holds the sweep parameters that the attribute-driven dialog shows and edits. Index sets field
 * order, Hide keeps a field out of the dialog, and MinValue and MaxValue limit the input; the
 * initial values serve as defaults.
 */
using AutobuildUi;
using RalleTra.TestPlugins;
using System;

namespace RalleTra.TestPlugins.PwrOutputImpedance_Q45x
{
    public class Settings
    {
        [Autobuild(FileNameCanBeEmpty = true, Index = 0, DisplayText = "RalleTra Settings File to Load", IsFileName = true)]
        public string SettingsFileName = "";

        [Autobuild(Index = 1, DisplayText = "Units")]
        public ConversionSetting Units = new ConversionSetting();


        /// <summary>
        /// Converted to dB through Units before being sent to the generator, and the same level is
        /// used at every point.
        /// </summary>
        [Autobuild(Index = 3, DisplayText = "Output Level []", MinValue = -100, MaxValue = 18, FormatString = "0")]
        public double OutputLevel = -10.0;

        [Autobuild(Index = 9, DisplayText = "Start Frequency (Hz)", MinValue = 1, MaxValue = 95000)]
        public double StartFreqHz = 20;

        /// <summary>
        /// MustBeGreaterThanIndex = 9 ties this value to the start frequency.
        /// </summary>
        [Autobuild(Index = 11, DisplayText = "Stop Frequency (Hz)", MinValue = 1, MaxValue = 95000, MustBeGreaterThanIndex = 9)]
        public double StopFreqHz = 20000;

        /// <summary>
        /// Used only when UsePointsPerOctave is false.
        /// </summary>
        [Autobuild(Index = 12, DisplayText = "Hz per Step", MinValue = 1, MaxValue = 10000)]
        public double HzPerStep = 500;

        [Autobuild(Index = 15, DisplayText = "Log Step")]
        public bool UsePointsPerOctave = true;

        /// <summary>
        /// Each step multiplies the frequency by 2^(1/n), so 3 gives about 1.26 per step.
        /// </summary>
        [Autobuild(Index = 17, DisplayText = "Points Per Octave", MinValue = 1, MaxValue = 20)]
        public int PointsPerOctave = 3;

        [Autobuild(Index = 25)]
        public AutoBuildSpacer FirstSpacer = new AutoBuildSpacer();

        /// <summary>
        /// Hidden, so 8 ohms is used unless a saved settings file holds another value.
        /// </summary>
        [Autobuild(Index = 30, DisplayText = "Load Impedance First Pass (ohms)", MinValue = .1, MaxValue = 1000, Hide = true)]
        public double LoadImpedanceFirstPass = 8.0;

        /// <summary>
        /// Hidden; 4 ohms unless a saved file holds another value.
        /// </summary>
        [Autobuild(Index = 31, DisplayText = "Load Impedance Second Pass (ohms)", MinValue = .1, MaxValue = 1000, Hide = true)]
        public double LoadImpedanceSecondPass = 4.0;

        [Autobuild(Index = 33, Hide = true)]
        public AutoBuildSpacer SecondSpacer = new AutoBuildSpacer();

        [Autobuild(Index = 34, DisplayText = "Plot Right Channel")]
        public bool PlotRight = false;


        [Autobuild(Index = 36, DisplayText = "Series Name", MaxLength = 64)]
        public string SeriesName = "";

        [Autobuild(Index = 40, Hide = true)]
        public int Iterations = 2;
    }
}
