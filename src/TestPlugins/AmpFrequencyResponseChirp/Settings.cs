/*
 * Holds the options for the chirp frequency-response test. Each public field carries an Autobuild
 * attribute that supplies its display text and its order index, and for the numeric fields also
 * the allowed range and the display format.
 */
using System;

namespace RalleTra.TestPlugins.AmpFrequencyResponseChirp
{
    public class Settings
    {
        /// <summary>
        /// FileNameCanBeEmpty lets the empty default stand for no settings file to load.
        /// </summary>
        [Autobuild(Index = 0, DisplayText = "RalleTra Settings File to Load", IsFileName = true, FileNameCanBeEmpty = true)]
        public string SettingsFileName = "";

        [Autobuild(Index = 1, DisplayText = "Units")]
        public ConversionSetting Units = new ConversionSetting();

        /// <summary>
        /// Accepts values from -100 to 18, shown without decimals.
        /// </summary>
        [Autobuild(Index = 3, DisplayText = "Output Level []", MinValue = -100, MaxValue = 18, FormatString = "0")]
        public double OutputLevel = -10;

        [Autobuild(Index = 5 , DisplayText = "Octaves Smoothing (1/N, 0 = Off), N =", MinValue = 0, MaxValue = 96, FormatString = "0")]
        public int SmoothingDenominator = 0;

        [Autobuild(Index = 7, DisplayText = "Right Channel as Reference")]
        public bool RightAsReference = false;

        [Autobuild(Index = 10, DisplayText = "Plot Right Channel")]
        public bool PlotRight = false;

        [Autobuild(Index = 14, DisplayText = "Plot Phase")]
        public bool PlotPhase = false;

        [Autobuild(Index = 18, DisplayText = "Plot as Gain")]
        public bool PlotAsGain = false;

        [Autobuild(Index = 36, DisplayText = "Series Name", MaxLength = 64)]
        public string SeriesName = "";
    }
}
