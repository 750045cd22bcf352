namespace RalleTra
{
    /// <summary>
    /// Descriptions of the graph presets, indexed by GraphType
    /// </summary>
    public static class GraphTypes
    {
        /// <summary>
        /// Keep entries in GraphType order, because lookups index this array with (int)GraphType.
        /// </summary>
        public static readonly string[] GraphDescriptions = { "Spectrum", "Relative spectrum", "Time" };
    }
}
