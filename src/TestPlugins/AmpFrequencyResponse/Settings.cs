/*
 * Holds the user-editable parameters for the amplifier frequency-response test. Each public field
 * carries an Autobuild attribute that gives its label, its position and its limits for an edit
 * form. The Index values set the field order and do not need to be consecutive. Some attributes
 * refer to another field by that Index so the two values can be compared.
 */
using System;
using System.Windows.Forms;
using AutobuildUi;

namespace RalleTra.TestPlugins.AmpFrequencyResponse
{
    public class Settings
    {
        [Autobuild(FileNameCanBeEmpty = true, Index = 0, DisplayText = "RalleTra Settings File to Load", IsFileName = true)]
        public string SettingsFileName = "";

        [Autobuild(Index = 1, DisplayText = "Units")]
        public ConversionSetting Units = new ConversionSetting();

        [Autobuild(Index = 3, DisplayText = "Start Level []", MinValue = -100.0, MaxValue = 18.0, FormatString = "0")]
        public double StartLevelDbv = -10.0;

        /// <summary>
        /// MustBeGreaterThanOrEqualIndex = 3 points at StartLevelDbv's Index, so the stop level is
        /// checked against the start level; for example, start -10 with stop 0 passes.
        /// </summary>
        [Autobuild(Index = 4, DisplayText = "Stop Level []", MinValue = -100.0, MaxValue = 18.0, FormatString = "0", MustBeGreaterThanOrEqualIndex = 3)]
        public double StopLevelDbv = 0.0;

        [Autobuild(Index = 6, DisplayText = "Increment (dB)", MinValue = 1.0, MaxValue = 20.0)]
        public double IncLevel = 2.0;

        [Autobuild(Index = 7)]
        public AutoBuildSpacer levelFrequencySpacer = new AutoBuildSpacer();

        [Autobuild(Index = 9, DisplayText = "Start Frequency (Hz)", MinValue = 1.0, MaxValue = 95000.0)]
        public double StartFreqHz = 20.0;

        /// <summary>
        /// MustBeGreaterThanIndex = 9 ties this field to StartFreqHz and needs a strictly greater
        /// value, while the level pair allows the two values to be equal.
        /// </summary>
        [Autobuild(Index = 11, DisplayText = "Stop Frequency (Hz)", MinValue = 1.0, MaxValue = 95000.0, MustBeGreaterThanIndex = 9)]
        public double StopFreqHz = 20000.0;

        [Autobuild(Index = 12, DisplayText = "Hz per Step", MinValue = 1.0, MaxValue = 10000.0)]
        public double HzPerStep = 500.0;

        [Autobuild(Index = 15, DisplayText = "Log Step")]
        public bool UsePointsPerOctave = true;

        [Autobuild(Index = 17, DisplayText = "Points Per Octave", MinValue = 1.0, MaxValue = 20.0)]
        public int PointsPerOctave = 3;

        [Autobuild(Index = 25)]
        public AutoBuildSpacer seriesSpacer = new AutoBuildSpacer();

        [Autobuild(Index = 32, DisplayText = "Plot as Gain")]
        public bool PlotAsGain;

        [Autobuild(Index = 34, DisplayText = "Plot Right Channel")]
        public bool PlotRight;

        [Autobuild(Index = 36, DisplayText = "Series Name", MaxLength = 64)]
        public string SeriesName = "";
    }
}
