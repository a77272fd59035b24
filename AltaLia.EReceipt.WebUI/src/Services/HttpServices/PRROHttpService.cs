/*
 * Calls the PRRO controller to start restoring receipt history and to poll the progress of that
 * restore. Each call puts the caller's bearer token on the client's default headers.
 * RestoreReceipts reports only success or failure, while GetRestoreStatus returns the progress
 * model or null.
 */
using System.Text;

using Microsoft.AspNetCore.Components;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using AltaLia.Prro.Core.Models;

using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.PRRO;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using System.Net.Http.Headers;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class PRROHttpService : BaseHttpService
    {
        private readonly ILogger<PRROHttpService> _logger;

        public PRROHttpService(IHttpClientFactory httpClient,
                              ILogger<PRROHttpService> logger,
                              IErrorMessageHandlingService errorMessageHandling) : base(httpClient, errorMessageHandling, "PRRO")
        {
            _logger = logger;
        }

        public async Task<bool> RestoreReceipts(RestoreReceipts restoreReceiptModel, TokenModel token)
        {
            string content = JsonConvert.SerializeObject(restoreReceiptModel);

            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");

            var response = await HttpClient.PostAsync($"api/{Controller}/RestoreHistory/", httpContent);

            // Both branches return the status flag, so the result is true on success and false
            // after HandleErrorMessages runs.
            if (response.IsSuccessStatusCode)
                return response.IsSuccessStatusCode;

            HandleErrorMessages(response);
            return response.IsSuccessStatusCode;
        }

        public async Task<ProgressStatusModel> GetRestoreStatus(TokenModel token)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);

            var response = await HttpClient.GetAsync($"api/{Controller}/GetRestoreReceiptState/");

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<ProgressStatusModel>();

            // On this failure path the body is read as text, and that string, not the response, is
            // passed to HandleErrorMessages. The method then returns null, which callers must
            // treat as an unknown status.
            HandleErrorMessages(await response.Content.ReadAsStringAsync());
            return null;
        }
    }
}
