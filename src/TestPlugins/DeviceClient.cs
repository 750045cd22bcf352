/*
 * Talks to a device's HTTP server through one shared static HttpClient, whose base address the
 * static constructor sets from a looked-up string. Reads go through the GET helper, which parses
 * the reply as a flat JSON object of string values; its keyed overload returns one entry. Writes
 * send a small JSON body by PUT. Both helpers throw on a non-success status code.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace RalleTra.TestPlugins
{
    public static class DeviceClient
    {
        private static HttpClient httpClient;
        private static string server;

        static DeviceClient()
        {
            httpClient = new HttpClient();
            SetServer(Strings.Get(53592));
        }

        private static void SetServer(string s)
        {
            server = s;
            // Replaces the shared client with one rooted at the new address, so later relative
            // paths resolve against it.
            httpClient = new HttpClient { BaseAddress = new Uri(server) };
        }

        /// <summary>
        /// Get the QA450 server version
        /// </summary>
        public static async Task<double> GetVersion()
        {
            // Parsed with the invariant culture, so a reply such as "1.5" reads as 1.5 whatever
            // the machine's locale.
            return Convert.ToDouble(await QA450GET(server + Strings.Get(53622), Strings.Get(22942)), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// returns true if connected to QA450 Server
        /// </summary>
        public static async Task<bool> IsConnected()
        {
            // Any failure, such as a refused connection, a non-success status or a missing key, is
            // logged and reported as false rather than thrown.
            try
            {
                return Convert.ToBoolean(await QA450GET(server + Strings.Get(53606), Strings.Get(22942)));
            }
            catch (Exception ex)
            {
                Log2.LogLine(Strings.Get(53521) + ex.Message);
            }

            return false;
        }

        public static async Task SetDefaults()
        {
            await QA450PUT(server + Strings.Get(54143));
        }

        /// <summary>
        /// Sets the QA450 Load impedance. 0, 4 or 8 ohms.
        /// </summary>
        public static async Task SetImpedance(int impedanceOhms)
        {
            // Only 0, 4 and 8 are accepted; each maps to its own request path and any other value
            // throws.
            if (impedanceOhms == 0)
            {
                await QA450PUT(Strings.Get(53564));
            }
            else if (impedanceOhms == 4)
            {
                await QA450PUT(Strings.Get(53546));
            }
            else if (impedanceOhms == 8)
            {
                await QA450PUT(Strings.Get(53696));
            }
            else
                throw new NotImplementedException(Strings.Get(53758));
        }

        private static async Task QA450PUT(string path, string key = "", int value = 0)
        {


            // With no key the body is a fixed looked-up string; otherwise the key and value are
            // formatted into it.
            string json = key != "" ? string.Format(Strings.Get(53421), key, value) : Strings.Get(53587);

            var dataContent = new StringContent(json, Encoding.UTF8, Strings.Get(64720));

            using HttpResponseMessage response = await httpClient.PutAsync(path, dataContent);

            response.EnsureSuccessStatusCode();
        }

        private static async Task<Dictionary<string, string>> QA450GET(string path)
        {
            // Headers are cleared on each call because the client is shared, so only the one
            // Accept value remains.
            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(Strings.Get(64720)));

            using HttpResponseMessage response = await httpClient.GetAsync(path);

            response.EnsureSuccessStatusCode();

            // Throws if the body isn't a JSON object whose values are all strings.
            return JsonSerializer.Deserialize<Dictionary<string, string>>(response.Content.ReadAsStringAsync().Result);
        }

        private static async Task<string> QA450GET(string path, string key)
        {
            var o = await QA450GET(path);

            // Throws KeyNotFoundException when the reply lacks the key.
            return o[key].ToString();
        }
    }
}
