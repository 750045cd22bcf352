/*
 * Holds one sweep step's requested and measured levels plus its distortion and load power results.
 */
namespace RalleTra.TestPlugins.PwrThdVersusPower
{
    public class TestPoint
    {
        public double OutputLevelDbv;
        public double InputLevelDbv;
        internal Analyzer.MeasurementResult distortion;
        internal Analyzer.MeasurementResult loadPowerWatts;
    }
}
