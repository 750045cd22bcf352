using System;

namespace RalleTra
{
    /// <summary>
    /// Main graph UI settings (subset of App)
    /// </summary>
    public class UiSettings
    {
        /// <summary>
        /// Index of the active graph type
        /// </summary>
        public GraphType PresetIndex = 0;

        /// <summary>
        /// Display left channel results
        /// </summary>
        public bool DisplayLeft = true;

        /// <summary>
        /// Display right channel results
        /// </summary>
        public bool DisplayRight = true;

        /// <summary>
        /// User-specified graph title
        /// </summary>
        public string GraphTitle = "";

        /// <summary>
        /// Y axis display units
        /// </summary>
        public AmplitudeUnits DacUnits;

        /// <summary>
        /// Graph type presets
        /// </summary>
        public GraphPresets Presets = new GraphPresets();

        /// <summary>
        /// How to show input, ouput, or both on the same graph
        /// </summary>
        public DisplayOptionsInputOutput displayOptions;

        /// <summary>
        /// The four axis limits read and write the active preset directly. Changing PresetIndex
        /// switches all four to that preset's stored values, and each throws if Presets is still
        /// empty.
        /// </summary>
        public double XMin
        {
            get { return GetActivePreset().XMin; }
            set { GetActivePreset().XMin = value; }
        }
        public double XMax
        {
            get { return GetActivePreset().XMax; }
            set { GetActivePreset().XMax = value; }
        }
        public double YMin
        {
            get { return GetActivePreset().YMin; }
            set { GetActivePreset().YMin = value; }
        }
        public double YMax
        {
            get { return GetActivePreset().YMax; }
            set { GetActivePreset().YMax = value; }
        }

        public bool IsLogX()
        {
            // This uses the same index-by-enum lookup as GetActivePreset.
            if (Presets.PresetList[(int)PresetIndex].XScaleType == ScaleType.Log)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns true if the current display represents frequency
        /// </summary>
        /// <returns></returns>
        public bool IsFreqDisplay()
        {
            // Only the two spectrum types count as frequency displays; every other GraphType
            // returns false.
            switch (PresetIndex)
            {
                case GraphType.SpectrumAbsolute:
                case GraphType.SpectrumRelative:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True if time domain display is active
        /// </summary>
        /// <returns></returns>
        public bool IsTimeDisplay()
        {
            if (PresetIndex== GraphType.Time)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True if the y axis represents amplitude
        /// </summary>
        /// <returns></returns>
        public bool IsYAxisAbsolute()
        {
            // Dbv and Volts are absolute units; any other unit, such as Dbr, counts as relative.
            switch (GetActivePreset().YAxisUnits)
            {
                case AmplitudeUnits.Dbv:
                case AmplitudeUnits.Volts:
                    return true;
            }
            return false;
        }
        public void SetPreset(GraphType preset)
        {
            // There is no range check here. An index past the populated presets fails only on the
            // next access through GetActivePreset.
            PresetIndex = preset;
        }
        public GraphPreset GetActivePreset()
        {
            // This relies on PresetList order matching GraphType values, as set up by
            // GraphPresets.PopulateDefaults.
            return Presets.PresetList[(int)PresetIndex];
        }
    }
}
