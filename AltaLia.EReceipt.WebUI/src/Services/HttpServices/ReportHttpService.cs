/*
 * Fetches Z, X and periodic sales reports from the SalesReport controller. Each method serializes
 * its argument as a JSON body, puts the access token on the client's default Authorization header,
 * and posts to an endpoint named after the method. It then decodes the reply as a registrar entry,
 * a JSON string or the raw body bytes. On failure most methods pass the response to
 * HandleErrorMessages and return null, so callers must check for null. GetXReport skips the
 * handler, and GetTxtPeriodicReport passes a fixed message key instead.
 */
using System.Text;

using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Documents.Interfaces;

using AltaLia.EReceipt.SharedModels.SalesReport;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using System.Net.Http.Headers;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class ReportHttpService : BaseHttpService
    {
        private readonly ILogger<ReportHttpService> _logger;

        public ReportHttpService(IHttpClientFactory httpClient,
                              ILogger<ReportHttpService> logger,
                              IErrorMessageHandlingService errorMessageHandling) : base(httpClient, errorMessageHandling, "SalesReport")
        {
            _logger = logger;
        }

        /// <summary>
        /// The bare shift id is the whole body, so shift 42 is sent as the JSON text 42 rather than
        /// as an object.
        /// </summary>
        public async Task<IRegistrarEntry> GetZReport(int shiftId, string accessToken)
        {
            var content = JsonConvert.SerializeObject(shiftId);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            // Setting the default header changes the shared client, so the token remains on later
            // calls through it until another method overwrites it.
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/GetZReport/", httpContent);

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<IRegistrarEntry>();

            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// ReadAsAsync&lt;string&gt; expects the body to be a JSON string, so a reply of "abc" in
        /// quotes comes back as abc.
        /// </summary>
        public async Task<string> GetTxtZReport(GetReceiptVisualizationModel getTxtZReportModel, string accessToken)
        {
            var content = JsonConvert.SerializeObject(getTxtZReportModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/GetTxtZReport/", httpContent);

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<string>();

            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// The image is returned exactly as the response body bytes, with no decoding.
        /// </summary>
        public async Task<byte[]> GetJpgZReport(GetReceiptVisualizationModel getReceiptVisualizationModel, string accessToken)
        {
            var content = JsonConvert.SerializeObject(getReceiptVisualizationModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/GetJpgZReport/", httpContent);

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsByteArrayAsync();

            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// A null userId serializes to the JSON literal null, which is still posted as the body.
        /// </summary>
        public async Task<IRegistrarEntry> GetXReport(Guid? userId, string accessToken)
        {
            var content = JsonConvert.SerializeObject(userId);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/GetXReportWithoutConvertors/", httpContent);

            // A failure here returns null without calling HandleErrorMessages, so no error message
            // is raised for a failed X report.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<IRegistrarEntry>();

            return null;
        }

        /// <summary>
        /// Returns the text form of an X report, decoded the same way as in GetTxtZReport.
        /// </summary>
        public async Task<string> GetTxtXReport(GetTxtXReportModel getTxtXReportModel, string accessToken)
        {
            var content = JsonConvert.SerializeObject(getTxtXReportModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/GetTxtXReport/", httpContent);

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<string>();

            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// As in GetJpgZReport, the body bytes are returned unchanged.
        /// </summary>
        public async Task<byte[]> GetJpgXReport(GetJpgXReportModel getJpgXReportModel, string accessToken)
        {
            var content = JsonConvert.SerializeObject(getJpgXReportModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/GetJpgXReport/", httpContent);

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsByteArrayAsync();

            HandleErrorMessages(response);
            return null;
        }

        public async Task<string> GetTxtPeriodicReport(GetFormattedPeriodicReportModel getPeriodicReportModel, string accessToken)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var content = JsonConvert.SerializeObject(getPeriodicReportModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/GetTxtPeriodicReport/", httpContent);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsAsync<string>();
            }

            // The fixed key "file_download_error" is reported instead of the response, so the
            // server's own error text is not used for periodic text reports.
            HandleErrorMessages("file_download_error");
            return null;
        }

        /// <summary>
        /// Posts the same periodic model type as the text variant, but to the JPG endpoint, and
        /// returns the raw bytes.
        /// </summary>
        public async Task<byte[]> GetJpgPeriodicReport(GetFormattedPeriodicReportModel getJpgPeriodicReportModel, string accessToken)
        {
            var content = JsonConvert.SerializeObject(getJpgPeriodicReportModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/GetJpgPeriodicReport/", httpContent);

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsByteArrayAsync();

            HandleErrorMessages(response);
            return null;
        }
    }
}
