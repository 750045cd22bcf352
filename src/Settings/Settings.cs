using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RalleTra
{

    /// <summary>
    /// Main app settings. All of these get serialized to XML.
    /// This allows the UI state to be preserved
    /// </summary>
    [Serializable, XmlRoot("Settings")]
    public class Settings
    {
        /// <summary>
        /// Keep track of the Settings version
        /// </summary>
        public int Version = 1;

        /// <summary>
        /// Scope acquisition settings
        /// </summary>
        public AcqSettings AcqSettings;

        /// <summary>
        /// App UI settings
        /// </summary>
        public AppSettings AppSettings;

        /// <summary>
        /// Graph UI settings
        /// </summary>
        public UiSettings UiSettings;
        public double OffsetDbr;
        public int Averaging = 1;
        public EFundSelection FundSelection = EFundSelection.TrackPeak;
        public double FundFreq = 1000;
        public double UserFundFreq = 1000;
        public bool DisplayFundMarker = true;
        /// <summary>
        /// Empty strings rather than null keep these names non-null on a freshly built instance.
        /// </summary>
        public string DbrAltTitle = "";
        public bool DisplayPeakAsPower;
        public double LoadImpedance = 8;
        public bool ShowNpDMeasurement = true;
        public double LogStartFreq = 20;
        public double LogStopFreq = 20000;
        public double LinStartFreq = 0;
        public double LinStopFreq = 20000;
        public bool ShowRMSAsLin;
        public double MeasureStartFreq = 20;
        public double MeasureStopFreq = 20000;
        public bool FrDisplayMaskPassFail;
        public bool FrDisplayPhase;
        public bool FrUseRightChannelAsReference = false;
        public double FrWindowSec = 0;
        public int FrSmoothingOctavesDenominator = SignalMath.SmoothingDivisor;
        public string FrMaskFile = "";
        public WeightingType Weighting;
        public int FpIs2Width = 32;
        public string AuditionFileName = "";
        public string AuditionPath = AppDefaults.AppDataFolder;
        public int AuditionVolume = 20;
        public bool IdleToneGeneration;

        public List<Measurements> MeasurementList = new List<Measurements>();
        /// <summary>
        /// XmlSerializer runs this constructor before applying saved values, so these initializers
        /// and the default presets remain for any element missing from the file.
        /// </summary>
        public Settings()
        {
            AcqSettings = new AcqSettings();
            AppSettings = new AppSettings();
            UiSettings = new UiSettings();
            UiSettings.Presets.PopulateDefaults();
        }
        /// <summary>
        /// Copy all of the settings
        /// </summary>
        /// <returns></returns>
        public Settings Clone()
        {
            // MemberwiseClone makes a shallow copy: AcqSettings, AppSettings, UiSettings and
            // MeasurementList stay shared with this instance, so changes made to them through the
            // copy also change the original.
            return (Settings)this.MemberwiseClone();
        }
    }
}
