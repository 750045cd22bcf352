/*
 * Keeps an ordered list of graph display presets and can fill it with three defaults. The first
 * two are an absolute spectrum in dBV and a relative one in dBr, both 20 Hz to 20 kHz on log axes.
 * The third is a linear time view from -1 to 1 volts. A preset's position in the list, not its
 * description, is what selects it.
 */
using System.Collections.Generic;

namespace RalleTra
{
    /// <summary>
    /// This class holds a list of presets for the graph display
    /// </summary>
    public class GraphPresets
    {
        /// <summary>
        /// UiSettings reads this list by casting PresetIndex to int, so the list index ties a
        /// preset to its GraphType.
        /// </summary>
        public List<GraphPreset> PresetList;

        /// <summary>
        /// Constructor
        /// </summary>
        public GraphPresets()
        {
            PresetList = new List<GraphPreset>();
        }
        /// <summary>
        /// Create some default known presets and add them to the preset sets list
        /// </summary>
        public void PopulateDefaults()
        {
            // The Add order must follow the numeric GraphType values that UiSettings uses as
            // indexes. Calling this again appends a second set after the first three instead of
            // replacing them.
            var graphPreset = new GraphPreset();
            graphPreset.GraphDesc = RalleTra.GraphTypes.GraphDescriptions[(int)GraphType.SpectrumAbsolute];
            graphPreset.XMin = 20;
            graphPreset.XMax = 20000;
            graphPreset.YMin = -170;
            graphPreset.YMax = 10;
            graphPreset.YAxisUnits = AmplitudeUnits.Dbv;
            graphPreset.XScaleType = ScaleType.Log;
            graphPreset.YScaleType = ScaleType.Log;
            PresetList.Add(graphPreset);

            graphPreset = new GraphPreset();
            graphPreset.GraphDesc = RalleTra.GraphTypes.GraphDescriptions[(int)GraphType.SpectrumRelative];
            graphPreset.XMin = 20;
            graphPreset.XMax = 20000;
            graphPreset.YMin = -170;
            graphPreset.YMax = 10;
            graphPreset.YAxisUnits = AmplitudeUnits.Dbr;
            graphPreset.XScaleType = ScaleType.Log;

            graphPreset.YScaleType = ScaleType.Log;
            PresetList.Add(graphPreset);

            graphPreset = new GraphPreset();
            graphPreset.GraphDesc = RalleTra.GraphTypes.GraphDescriptions[(int)GraphType.Time];

            graphPreset.XMin = 0;
            graphPreset.XMax = 5;
            graphPreset.YMin = -1;
            graphPreset.YMax = 1;
            graphPreset.YAxisUnits = AmplitudeUnits.Volts;
            graphPreset.XScaleType = ScaleType.Linear;
            graphPreset.YScaleType = ScaleType.Linear;
            PresetList.Add(graphPreset);
        }
        /// <summary>
        /// The index goes straight to the List, which throws ArgumentOutOfRangeException outside 0
        /// to Count-1.
        /// </summary>
        public GraphPreset this[int index]
        {
            get
            {
                return PresetList[index];
            }
        }
    }
}
