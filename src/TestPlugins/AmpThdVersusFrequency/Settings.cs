/*
 * Holds the sweep parameters for a THD versus frequency test as public fields, each tagged with an
 * Autobuild attribute giving an index, a display label and, for numbers, a minimum and maximum.
 * The level fields bound a stepped level range, and the frequency fields bound a sweep stepped
 * either by HzPerStep or by PointsPerOctave, depending on UsePointsPerOctave.
 */
using AutobuildUi;

using System;

namespace RalleTra.TestPlugins.AmpThdVersusFrequency
{
    public class Settings
    {
        [Autobuild(Index = 0, DisplayText = "Measure THD+N instead of THD")]
        public bool IsTHDpN = true;

        [Autobuild(FileNameCanBeEmpty = true, Index = 0, DisplayText = "RalleTra Settings File to Load", IsFileName = true)]
        public string SettingsFileName = "";

        [Autobuild(Index = 1, DisplayText = "Units")]
        public ConversionSetting Units = new ConversionSetting();

        [Autobuild(Index = 3, DisplayText = "Start Level []", MinValue = -100, MaxValue = 18, FormatString = "0")]
        public double StartLevelDbv = -10;

        /// <summary>
        /// Has no initializer, so it starts at 0; MustBeGreaterThanOrEqualIndex = 3 ties it to
        /// StartLevelDbv, the field with Index 3.
        /// </summary>
        [Autobuild(Index = 4, DisplayText = "Stop Level []", MinValue = -100, MaxValue = 18, FormatString = "0", MustBeGreaterThanOrEqualIndex = 3)]
        public double StopLevelDbv;

        [Autobuild(Index = 6, DisplayText = "Increment (dB)", MinValue = 1, MaxValue = 20)]
        public double IncLevel = 2.0;

        [Autobuild(Index = 7)]
        public AutoBuildSpacer SpacerAfterIncLevel = new AutoBuildSpacer();

        [Autobuild(Index = 9, DisplayText = "Start Frequency (Hz)", MinValue = 1, MaxValue = 95000)]
        public double StartFreqHz = 20;

        /// <summary>
        /// MustBeGreaterThanIndex = 9 ties it to StartFreqHz, the field with Index 9.
        /// </summary>
        [Autobuild(Index = 11, DisplayText = "Stop Frequency (Hz)", MinValue = 1, MaxValue = 95000, MustBeGreaterThanIndex = 9)]
        public double StopFreqHz = 20000;

        [Autobuild(Index = 12, DisplayText = "Hz per Step", MinValue = 1, MaxValue = 10000)]
        public double HzPerStep = 500;

        [Autobuild(Index = 15, DisplayText = "Log Step")]
        public bool UsePointsPerOctave = true;

        /// <summary>
        /// A value of 3 means three frequency points per doubling of frequency.
        /// </summary>
        [Autobuild(Index = 17, DisplayText = "Points Per Octave", MinValue = 1, MaxValue = 20)]
        public int PointsPerOctave = 3;

        [Autobuild(Index = 25)]
        public AutoBuildSpacer SpacerBeforeAutoset = new AutoBuildSpacer();

        [Autobuild(Index = 34, DisplayText = "Plot Right Channel")]
        public bool PlotRight = false;

        [Autobuild(Index = 36, DisplayText = "Autoset Input Range")]
        public bool AutosetInputRange = true;

        [Autobuild(Index = 38, DisplayText = "Input Level Range Adder (dB)", MinValue = 6, MaxValue = 30)]
        public double InputLevelAdder = 18;
    }
}
