/*
 * ReceiptHttpService sends receipt requests to routes of the form api/{Controller}/... and turns
 * the answers into receipt models, text, image bytes or progress status. Most methods serialize
 * their model to UTF-8 JSON, POST it, and deserialize the body on success. Before each request the
 * method writes the caller's access token into the client's default Authorization header. Failures
 * usually go to the inherited HandleErrorMessages and give null. SearchReceipts returns null
 * without reporting, and DownloadFile and GetProgress throw on 401.
 */
using System.Text;

using Newtonsoft.Json;

using AltaLia.Prro.Core.Models;
using AltaLia.Prro.Core.Models.Receipt;

using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using System.Net.Http.Headers;
using System.Net;
using AltaLia.EReceipt.SharedModels.Receipt.Filters;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class ReceiptHttpService : BaseHttpService
    {
        private readonly ILogger<ReceiptHttpService> _logger;

        /// <summary>
        /// The literal "Receipt" goes to the base constructor together with the client factory and
        /// the error service; the routes below read Controller, never a literal.
        /// </summary>
        public ReceiptHttpService(IHttpClientFactory httpClient,
                              ILogger<ReceiptHttpService> logger,
                              IErrorMessageHandlingService errorMessageHandling) : base(httpClient, errorMessageHandling, "Receipt")
        {
            _logger = logger;
        }

        public async Task<ReceiptExtended> GetReceipt(GetReceiptModel getReceiptModel, string accessToken)
        {
            var content = JsonConvert.SerializeObject(getReceiptModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            // DefaultRequestHeaders belongs to the client, not to this request, so the token stays
            // on every later request sent through the same HttpClient until another method
            // overwrites it.
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/Get/", httpContent);

            // On success the body must deserialize to ReceiptExtended. On any other status the
            // whole response goes to HandleErrorMessages and the method returns null, so null
            // means the failure was already reported.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<ReceiptExtended>();

            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// Distinguishes a date-range validation failure from other failures so the user gets a
        /// specific message. The match is on substrings of the raw error body, so it depends on the
        /// server keeping the words FilterDateRange and Invalid in it.
        /// </summary>
        public async Task<InternalFilterReceiptsResultModel> GetAllByFilter(FilterReceiptsModel receiptFilterModel, string accessToken)
        {
            var content = JsonConvert.SerializeObject(receiptFilterModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/GetByFilter/v2/", httpContent);

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<InternalFilterReceiptsResultModel>();

            // The error body is read as plain text for the checks below. A body containing both
            // "FilterDateRange" and "Invalid" leads to "invalid_date_range". A body with only
            // "Invalid", or none of the words, leads to "receipts_filtering_error". The two keys
            // are passed instead of the response.
            var message = await response.Content.ReadAsStringAsync();
            if (message.Contains("FilterDateRange") && message.Contains("Invalid"))
                HandleErrorMessages("invalid_date_range");
            else
                HandleErrorMessages("receipts_filtering_error");

            return null;
        }

        /// <summary>
        /// Failures return null without calling the error handler, so the caller has to treat null
        /// as "no result" itself.
        /// </summary>
        public async Task<List<InternalFilterReceiptItem>> SearchReceipts(SearchReceiptModel orderTaxNum, string accessToken)
        {
            var content = JsonConvert.SerializeObject(orderTaxNum);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/Search/", httpContent);

            if (!response.IsSuccessStatusCode)
                return null;

            // An empty JSON array gives an empty list, which callers can tell apart from the null
            // returned on failure.
            var message = await response.Content.ReadAsAsync<List<InternalFilterReceiptItem>>();
            return message;
        }

        public async Task<string> GetTxt(GetVisualReceiptModel getTxtReceiptModel, string accessToken)
        {
            var content = JsonConvert.SerializeObject(getTxtReceiptModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/GetTxt/", httpContent);

            // ReadAsAsync<string> deserializes the body as a string value through the media-type
            // formatters, which differs from GetJpgByFilter, whose body is returned untouched.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<string>();

            HandleErrorMessages(response);
            return null;
        }

        public async Task<byte[]> GetJpg(GetVisualReceiptModel getJpgReceiptModel, string accessToken)
        {
            var content = JsonConvert.SerializeObject(getJpgReceiptModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/GetJpg/", httpContent);

            // The bytes are returned as they arrive; neither the content type nor the length is
            // checked.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsByteArrayAsync();

            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// Unlike GetJpg, the success body is returned as raw text and not as bytes.
        /// </summary>
        public async Task<string> GetJpgByFilter(FilterReceiptsModel receiptFilterModel, string accessToken)
        {
            var content = JsonConvert.SerializeObject(receiptFilterModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/GetJpgByFilter/", httpContent);

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsStringAsync();

            // This repeats the substring test in GetAllByFilter and uses the same two error keys,
            // so a change to those keys must be made in both places.
            var message = await response.Content.ReadAsStringAsync();
            if (message.Contains("FilterDateRange") && message.Contains("Invalid"))
                HandleErrorMessages("invalid_date_range");
            else
                HandleErrorMessages("receipts_filtering_error");

            return null;
        }

        /// <summary>
        /// The path is put into the query without URL encoding, so characters such as &amp; or # in
        /// it would change the request.
        /// </summary>
        internal async Task<byte[]> DownloadFile(string path, string accessToken)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            // Unlike the POST methods, this sends no body; the only input is the path in the query
            // string.
            var response = await HttpClient.GetAsync($"api/{Controller}/DownloadFile?path={path}");

            // Unauthorized throws instead of returning null, so the caller can tell an expired
            // session from other failures.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new Exception("Unauthorized");

            // A failure other than 401 is reported through HandleErrorMessages and gives null. For
            // example, a 404 returns null, while a 401 never reaches this line.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsByteArrayAsync();

            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// Polled for the progress of a long-running receipt operation. 401 throws, other failures
        /// return null.
        /// </summary>
        internal async Task<ProgressStatusModel> GetProgress(string accessToken)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            // The request carries no identifier, so the server has to work out whose progress to
            // return from the bearer token alone.
            var response = await HttpClient.GetAsync($"api/{Controller}/GetProgress/");

            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new Exception("Unauthorized");

            // A successful body must deserialize to ProgressStatusModel. The same 401 check as in
            // DownloadFile runs before this, so only non-401 failures reach HandleErrorMessages.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<ProgressStatusModel>();

            HandleErrorMessages(response);
            return null;
        }
    }
}
