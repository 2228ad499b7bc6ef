using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RemoteSignClient.Models;

namespace RemoteSignClient.Helper
{
    public class SignRequestService
    {
        private string BaseUrl = Properties.Settings.Default.SignApiEndpoint;

        // Reuse a single client instance to avoid socket exhaustion
        // (each `using` spawns a new HttpClient and disposes it).
        // Create a custom handler so Windows authentication is used.
        private static HttpClient CreateHttpClient()
        {
            // Ensure modern TLS versions are enabled (some servers require TLS1.2 explicitly)
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var handler = new HttpClientHandler
            {
                UseDefaultCredentials = true,
            };

            var client = new HttpClient(handler);
            // set a reasonable timeout for external requests
            client.Timeout = TimeSpan.FromSeconds(10);
            return client;
        }

        private static readonly HttpClient _httpClient = CreateHttpClient();

        public async Task<List<SignRequestViewModel>> GetPendingRequestsAsync(string vknTckn)
        {
            var result = new List<SignRequestViewModel>();
            if (string.IsNullOrWhiteSpace(vknTckn)) return result;

            // Requires SignApiEndpoint without a trailing slash, otherwise the path gets a double
            // slash.
            string url = BaseUrl + "/signrequest?vkntckn=" + WebUtility.UrlEncode(vknTckn);

            try
            {
                var response = await _httpClient.GetAsync(url).ConfigureAwait(false);
                // Any non-success status yields an empty list, indistinguishable from having no
                // pending requests.
                if (!response.IsSuccessStatusCode) return result;

                string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(json)) return result;

                // Parse flexible JSON
                var token = JToken.Parse(json);
                // Accepts either a bare JSON array or an object with a "data" array; anything else
                // gives an empty list.
                JArray arr = token as JArray ?? token["data"] as JArray;
                if (arr == null) return result;

                foreach (var item in arr)
                {
                    var vm = new SignRequestViewModel
                    {
                        VknTckn = vknTckn,
                        kayit_id = (string)item["kayit_id"],
                        musteri_sign_xml = (string)item["musteri_sign_xml"],
                    };
                    result.Add(vm);
                }
            }
            catch
            {
                // Sessiz fail - UI tarafında gösterilmesin
            }

            return result;
        }

        /// <summary>
        /// Posts one signed request to {SignApiEndpoint}/signresponse; false when the send fails or
        /// the server does not answer with success.
        /// </summary>
        internal async Task<bool> SendSignResponseAsync(SignResponseModel response)
        {
            string url = BaseUrl + "/signresponse";
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(response), Encoding.UTF8, "application/json");
                var result = await _httpClient.PostAsync(url, content).ConfigureAwait(false);
                return result.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Logger.Error("SignRequestService.SendSignResponseAsync", ex.Message);
                return false;
            }
        }

        private DateTime? TryParseDate(JToken token)
        {
            if (token == null) return null;
            DateTime dt;
            if (DateTime.TryParse(token.ToString(), out dt)) return dt;
            return null;
        }
    }

    public enum DependencyStatus
    {
        Installed,
        NotInstalled,
        Error
    }
}
