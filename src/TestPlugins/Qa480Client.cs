/*
 * Wraps a remote HTTP JSON API in static async calls over one shared HttpClient, whose base
 * address is read from application settings on first use of the class. Reads fetch a JSON object
 * of string pairs and return one key's value, and writes send PUT requests. Non-success statuses
 * throw, except in IsConnected, which logs them and returns false.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace RalleTra.TestPlugins
{
    public static class Qa480Client
    {
        private static HttpClient sharedClient = new HttpClient();
        private static string baseUrl;

        static Qa480Client()
        {
            SetBaseUrl(Properties.Settings.Default.Qa480BaseUrl);
        }

        private static void SetBaseUrl(string url)
        {
            baseUrl = url;
            // An empty or malformed setting throws here, inside the static constructor, which
            // leaves the class unusable for the rest of the process.
            sharedClient = new HttpClient { BaseAddress = new Uri(baseUrl) };
        }

        public static async Task<double> GetVersion()
        {
            string VersionString = await GetRemoteSetting(baseUrl + "/api/info/version", "value");
            // Invariant culture makes a reply like "1.5" parse as 1.5 on any locale.
            return Convert.ToDouble(VersionString, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static async Task<bool> IsConnected()
        {
            try
            {
                string IsAvailable = await GetRemoteSetting(baseUrl + "/api/info/is_available", "value");
                // Text other than true or false throws and is caught below, as are network and
                // HTTP errors.
                return Convert.ToBoolean(IsAvailable);
            }
            catch (Exception ex)
            {
                Log2.LogLine("QA480 Access error: "+ ex.Message);
            }
            return false;
        }

        public static async Task SetDefaults()
        {
            await SendPutRequest(baseUrl + "/api/info/set_defaults");
        }
        
        public static async Task SetOutputLevel(int level)
        {
            await SendPutRequest(baseUrl + "/api/info/set_outputlevel_db/" + level.ToString());
        }

        private static async Task SendPutRequest(string uri, string key = "", int value = 0)
        {
            // With a key, the body is one pair with the value quoted, e.g. {"level":"5"}; without
            // a key it is {}.
            var content = new StringContent(key != "" ? string.Format("{{\"{0}\":\"{1}\"}}", key, value) : "{}", System.Text.Encoding.UTF8, "application/json");
            using HttpResponseMessage response = await sharedClient.PutAsync(uri, content);
            response.EnsureSuccessStatusCode();
        }

        private static async Task<System.Collections.Generic.Dictionary<string, string>> GetCurrentSettings(string uri)
        {
            // Accept-Header auf application/json setzen
            sharedClient.DefaultRequestHeaders.Clear();
            // Clearing first stops repeated calls from stacking duplicate Accept entries on the
            // shared client.
            sharedClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            using HttpResponseMessage response = await sharedClient.GetAsync(uri);
            response.EnsureSuccessStatusCode();

            // JSON-Antwort parsen und Dictionary zurückgeben
            return JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, string>>(response.Content.ReadAsStringAsync().Result);
        }

        private static async Task<string> GetRemoteSetting(string uri, string setting)
        {
            System.Collections.Generic.Dictionary<string, string> currentSettings = await GetCurrentSettings(uri);

            return currentSettings[setting].ToString();
        }
    }
   
}
