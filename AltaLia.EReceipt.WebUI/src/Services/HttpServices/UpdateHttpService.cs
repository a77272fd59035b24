/*
 * Talks to a separate update service through the named "update" HttpClient: it starts an update
 * run and queries status and versions. Paths begin with a slash, so they resolve from the root of
 * that client's base address.
 */
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class UpdateHttpService
    {
        private readonly HttpClient _httpClient;

        public UpdateHttpService(IHttpClientFactory httpClient)
        {
            _httpClient =
                httpClient.CreateClient("update");
        }

        /// <summary>
        /// Returns true whenever the POST completes, whatever the status code; only an exception
        /// thrown by the send reaches the caller.
        /// </summary>
        public async Task<bool> StartUpdating()
        {
            var httpContent = new StringContent("{}", Encoding.UTF8, "application/json");
            await _httpClient.PostAsync("/api/Update/UpdateServices/",
                httpContent);
            return true;
        }

        public Task GetStatus()
        {
            // The returned task completes with the response, but no caller of this method can read
            // it because the return type is a plain Task.
            return _httpClient.GetAsync("/api/Update/GetStatus/");
        }

        public async Task<string> GetVersion()
        {
            // The status code is not checked, so an error reply's body is read as the version too.
            // Any exception from the send or the read yields an empty string.
            try
            {
                var response = await _httpClient.GetAsync("/api/Update/GetCurrentVersion/");

                return await response.Content.ReadAsAsync<string>();
            }
            catch
            {
                return string.Empty;
            }
        }

        public async Task<string> GetLastVersion()
        {
            // Handled the same way as GetVersion: an unchecked status, with any exception turned
            // into an empty string.
            try
            {
                var response = await _httpClient.GetAsync("/api/Update/GetLastVersion/");

                return await response.Content.ReadAsAsync<string>();
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
