// Stand-in for the QuantAsylum QA450 load box as its server program shows it on http://localhost:9450 (the
// address in the program's string table, id 53592). Written from its one client, DeviceClient
// (src/TestPlugins/DeviceClient.cs), which PwrOutputImpedance_Q45x uses to switch the amplifier's load:
// GET /Status/Version and /Status/Connection answer {"Value":"..."}; PUT /Settings/Default takes the load
// off, PUT /Settings/Impedance/0, /4 and /8 switch it (no load, 4 ohms, 8 ohms).

using System.Collections.Generic;

namespace QaServers
{
    public class Qa450Server : JsonServer
    {
        public const string Prefix = "http://localhost:9450/";

        /// <summary>
        /// Firmware version the box reports
        /// </summary>
        public const string Version = "1.31";

        /// <summary>
        /// Load across the amplifier output in ohms, 0 = none
        /// </summary>
        public int ImpedanceOhms;

        protected override Dictionary<string, string> Answer(string method, string path)
        {
            switch (method + " " + path)
            {
                case "GET /Status/Version":
                    return new Dictionary<string, string> { { "Value", Version } };
                case "GET /Status/Connection":
                    return new Dictionary<string, string> { { "Value", "True" } };
                case "PUT /Settings/Default":
                case "PUT /Settings/Impedance/0":
                    return SetImpedance(0);
                case "PUT /Settings/Impedance/4":
                    return SetImpedance(4);
                case "PUT /Settings/Impedance/8":
                    return SetImpedance(8);
            }
            return null;
        }

        private Dictionary<string, string> SetImpedance(int ohms)
        {
            ImpedanceOhms = ohms;
            Log.WriteLine("QA450 load: " + (ohms == 0 ? "off" : ohms + " ohms"));
            return new Dictionary<string, string> { { "Value", ohms.ToString() } };
        }
    }
}
