namespace RalleTra
{
    /// <summary>
    /// Holds a display preset "view" for the graph
    /// </summary>
    public class GraphPreset
    {

        public string GraphDesc;

        /// <summary>
        /// Axis limits are stored as given; nothing here enforces XMin below XMax or YMin below
        /// YMax.
        /// </summary>
        public double XMin;
        public double XMax;
        public double YMin;
        public double YMax;

        private ScaleType xScaleType;
        private ScaleType yScaleType;

        /// <summary>
        /// The setters only store the value, without validation or change notification.
        /// </summary>
        public ScaleType XScaleType
        {
            get { return xScaleType; }
            set
            {
                xScaleType = value;
            }
        }
        public ScaleType YScaleType
        {
            get { return yScaleType; }
            set
            {
                yScaleType = value;
            }
        }
        public AmplitudeUnits YAxisUnits;

        /// <summary>
        /// True if this is a gain graph and not an output level
        /// </summary>
        public bool IsGain;

    }
}
