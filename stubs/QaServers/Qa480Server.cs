// Stand-in for the QuantAsylum QA480 generator, on http://localhost:9480 (where the program's setting
// Qa480BaseUrl points). Written from its one client, Qa480Client (src/TestPlugins/Qa480Client.cs),
// which AmpThdVersusInOutLevel_Qa480 uses to set the generator's level: GET /api/info/version and
// /api/info/is_available answer {"value":"..."}; PUT /api/info/set_defaults and
// /api/info/set_outputlevel_db/{dB} set the output level. is_available is the box's licence check: no
// licensed QA480 is here, so it answers False.

using System.Collections.Generic;

namespace QaServers
{
    public class Qa480Server : JsonServer
    {
        public const string Prefix = "http://localhost:9480/";

        /// <summary>
        /// Firmware version the box reports
        /// </summary>
        public const string Version = "1.05";

        /// <summary>
        /// Output level after set_defaults, dBV
        /// </summary>
        public const int DefaultOutputLevelDb = -10;

        /// <summary>
        /// Output level of the generator, dBV
        /// </summary>
        public int OutputLevelDb = DefaultOutputLevelDb;

        protected override Dictionary<string, string> Answer(string method, string path)
        {
            const string setLevel = "/api/info/set_outputlevel_db/";

            if (method == "GET" && path == "/api/info/version")
            {
                return new Dictionary<string, string> { { "value", Version } };
            }
            if (method == "GET" && path == "/api/info/is_available")
            {
                return new Dictionary<string, string> { { "value", "False" } };
            }
            if (method == "PUT" && path == "/api/info/set_defaults")
            {
                return SetOutputLevel(DefaultOutputLevelDb);
            }
            if (method == "PUT" && path.StartsWith(setLevel) && int.TryParse(path.Substring(setLevel.Length), out int level))
            {
                return SetOutputLevel(level);
            }
            return null;
        }

        private Dictionary<string, string> SetOutputLevel(int levelDb)
        {
            OutputLevelDb = levelDb;
            Log.WriteLine("QA480 output level: " + levelDb + " dBV");
            return new Dictionary<string, string> { { "value", levelDb.ToString() } };
        }
    }
}
