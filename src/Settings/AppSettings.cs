using System.Drawing;

namespace RalleTra
{
    /// <summary>
    /// Main app UI settings. This allows the UI state to be preserved
    /// </summary>
    public class AppSettings
    {        
        /// <summary>
        /// Location of the app window
        /// </summary>
        public Point Location;
        
        /// <summary>
        /// Size of the app window
        /// </summary>
        public Size Size;
    }
}
