/*
 * Wraps the server's Support API for the web UI. Each public method serializes its argument to
 * JSON with Newtonsoft, sets a Bearer token on the client and POSTs to api/{Controller}/Action;
 * the constructor hands "Support" to the base class as that controller value. The Authorization
 * header is written to HttpClient.DefaultRequestHeaders, so the token stays on that client
 * instance for later requests until the next call replaces it. Failure handling differs by method:
 * some pass the error body text to the base class's HandleErrorMessages, some pass the whole
 * response, and others just return null or false.
 */
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.SharedModels.FilteringModels;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.Support;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.Prro.Dto.PrroState;
using AltaLia.Prro.Dto.Shift;
using AltaLia.Prro.Documents.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class SupportHttpService : BaseHttpService
    {

        public SupportHttpService(IHttpClientFactory httpClientFactory,
            IErrorMessageHandlingService errorMessageHandlingService) : base(httpClientFactory,
                errorMessageHandlingService,
                $"Support")
        {

        }

        public async Task<List<SupportReceiptModel>> GetAllReceiptsByFilter(string accessToken, SupportFilterModel model)
        {
            // The token replaces whatever header an earlier call on this client left behind, so
            // every method sets it again before posting.
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var content = JsonConvert.SerializeObject(model);

            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/GetAllReceiptsByFilter/",
                httpContent);

            // On success the body is read as a list of receipts. On failure the body text goes to
            // the error handler and null is returned, so callers must check for null before using
            // the list.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<SupportReceiptModel>>();
            else
            {
                string message = await response.Content.ReadAsStringAsync();
                HandleErrorMessages(message);
                return null;
            }
        }


        /// <summary>
        /// Only whether the server answered with a 2xx status is reported. The error body is
        /// neither read nor passed to the error handler, so a refused update shows up solely as
        /// false.
        /// </summary>
        public async Task<bool> Update(UpdateReceipt receipt, string accessToken)
        {
            var content = JsonConvert.SerializeObject(receipt);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");

            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/UpdateReceipt/",
                httpContent);

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Failure returns null rather than 0, so a caller can tell a rejected request from a
        /// filter that matched no receipts. On success the body is read as a plain int: a reply of
        /// 42 yields 42.
        /// </summary>
        public async Task<int?> GetReceiptsCountByFilter(string accessToken, SupportFilterModel filterModel)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var content = JsonConvert.SerializeObject(filterModel);

            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/GetReceiptsCountByFilter/",
                httpContent);

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<int>();
            else
            {
                string message = await response.Content.ReadAsStringAsync();
                HandleErrorMessages(message);
                return null;
            }
        }

        public async Task<IRegistrarEntry> Get(string fiscalNumber, string? accessToken)
        {
            // The fiscal number is serialized on its own rather than inside an object, so a value
            // X is sent as the quoted JSON string "X".
            var content = JsonConvert.SerializeObject(fiscalNumber);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");

            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/Get/",
                httpContent);
            // Failure returns null without calling the error handler, so the caller gets no
            // message for a rejected lookup.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<IRegistrarEntry>();
            return null;
        }

        /// <summary>
        /// As in Update, only the status code is reported; the reply body is ignored on both
        /// success and failure.
        /// </summary>
        public async Task<bool> Create(CreateSupportReceiptModel model, string? accessToken)
        {
            var content = JsonConvert.SerializeObject(model);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");

            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/Create/",
                httpContent);
            return response.IsSuccessStatusCode;
        }


        public async Task<List<SupportReceiptModel>> SearchReceipts(SearchReceiptModel searcText, string? accessToken)
        {
            var content = JsonConvert.SerializeObject(searcText);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");

            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/Search/",
                httpContent);
            // A non-success status returns null without reporting the error.
            // GetAllReceiptsByFilter returns the same list type but does pass its error text to
            // the handler.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<SupportReceiptModel>>();
            return null;
        }


        /// <summary>
        /// Success is judged only by the status code; no error text is read or reported.
        /// </summary>
        public async Task<bool> SetManualOfflineFromUser(string accessToken, SetManualOffline setManualOffline)
        {
            var content = JsonConvert.SerializeObject(setManualOffline);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/SetManualOffline/",
                httpContent);

            return response.IsSuccessStatusCode;
        }


        /// <summary>
        /// The result is the status code alone; the reply body is not read in either case.
        /// </summary>
        public async Task<bool> SendReceipt(string accessToken, SendReceipt sendReceiptModel)
        {
            var content = JsonConvert.SerializeObject(sendReceiptModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/SendReceipt/",
                httpContent);

            return response.IsSuccessStatusCode;
        }


        public async Task<bool> UpdateOfflineReceiptsNumber(UpdateReceiptNumber updateNumberModel, string? accessToken)
        {
            var content = JsonConvert.SerializeObject(updateNumberModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/UpdateReceiptsNumber/",
                httpContent);
            // The server's own boolean reply is returned, so false can mean either a refused
            // request or a successful call that answered false. Only the refused case reaches the
            // error handler, which here gets the whole response rather than its body text.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<bool>();
            HandleErrorMessages(response);
            return false;
        }

        /// <summary>
        /// The GetSupportReceipt model is the body of the delete request, and the result comes from
        /// the status code alone.
        /// </summary>
        public async Task<bool> Delete(GetSupportReceipt receipt, string? accessToken)
        {
            var content = JsonConvert.SerializeObject(receipt);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/Delete/",
                httpContent);
            return response.IsSuccessStatusCode;

        }

        /// <summary>
        /// Posts to the same ChangeDocumentsTimestamp action as the ChangeDocumentsTimestamp method
        /// below, but with a trailing slash, an untyped body and no error reporting. Any object
        /// Newtonsoft can serialize is accepted as the payload.
        /// </summary>
        public async Task<bool> ChangeReceiptDateByFilter(object changeReceiptDate, string? accessToken)
        {
            var content = JsonConvert.SerializeObject(changeReceiptDate);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/ChangeDocumentsTimestamp/",
                httpContent);
            return response.IsSuccessStatusCode;

        }

        /// <summary>
        /// The untyped model is serialized as it is, and a non-success status returns null without
        /// reporting the error.
        /// </summary>
        public async Task<List<OfflineSession>> GetOfflineSessions(object model, string? accessToken)
        {
            var content = JsonConvert.SerializeObject(model);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/GetOfflineSessions/",
                httpContent);
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<OfflineSession>>();
            return null;
        }

        /// <summary>
        /// The token comes first here, while GetOfflineSessions takes it last, although both take
        /// an untyped model. Failure returns null with no error reporting.
        /// </summary>
        public async Task<PrroStateEntity> GetPrroStateFromStorage(string accessToken, object model)
        {
            var content = JsonConvert.SerializeObject(model);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/GetPrroStateFromStorage/",
                httpContent);

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<PrroStateEntity>();
            else
                return null;
        }

        /// <summary>
        /// Returns null when the server rejects the request, after its error text has been passed
        /// to the shared error handler.
        /// </summary>
        public async Task<List<ShiftEntity>> GetAllShifts(string accessToken, GetShiftsModel getShiftsModel)
        {
            var content = JsonConvert.SerializeObject(getShiftsModel);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/GetAllShifts/",
                httpContent);

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<ShiftEntity>>();
            // The handler gets the reply body text, not the response object, as in
            // GetAllReceiptsByFilter.
            string message = await response.Content.ReadAsStringAsync();
            HandleErrorMessages(message);
            return null;
        }

        /// <summary>
        /// Returns whether the server accepted the change; a refusal goes to the error handler. The
        /// path has no trailing slash, unlike the other actions in this class.
        /// </summary>
        public async Task<bool> ChangeDocumentsTimestamp(string accessToken, ChangeDocumentsTimestampModel model)
        {
            var content = JsonConvert.SerializeObject(model);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/ChangeDocumentsTimestamp",
                httpContent);
            // The success body is never read, so any value the server returns is discarded and
            // only the status decides the result.
            if (response.IsSuccessStatusCode)
                return true;
            HandleErrorMessages(response);
            return false;
        }
    }
}
