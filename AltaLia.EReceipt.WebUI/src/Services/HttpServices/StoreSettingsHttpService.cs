/*
 * Reads and saves a company's store settings through the StoreSettings controller, putting the
 * caller's bearer token on the client's default headers before each call. Get fetches the settings
 * by company id. CreateOrUpdate posts the whole model and returns the copy the server sends back.
 */
using System.Text;

using Newtonsoft.Json;

using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using System.Net.Http.Headers;
using System.Net;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class StoreSettingsHttpService : BaseHttpService
    {
        private readonly ILogger<StoreSettingsHttpService> _logger;

        public StoreSettingsHttpService(IHttpClientFactory httpClient,
                                        ILogger<StoreSettingsHttpService> logger,
                                        IErrorMessageHandlingService errorMessageHandling) : base(httpClient, errorMessageHandling, "StoreSettings")
        {
            _logger = logger;
        }

        public async Task<StoreSettingsModel> Get(Guid companyId, TokenModel token)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var response = await HttpClient.GetAsync($"api/{Controller}/Get/{companyId}");

            // A 401 throws a plain Exception before the success check. Callers therefore see an
            // exception for a rejected token, while every other failure returns null after
            // HandleErrorMessages.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new Exception("Unauthorized");

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<StoreSettingsModel>();

            HandleErrorMessages(response);
            return null;
        }

        public async Task<StoreSettingsModel> CreateOrUpdate(StoreSettingsModel storeSettings, TokenModel token)
        {
            var content = JsonConvert.SerializeObject(storeSettings);
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");

            var response = await HttpClient.PostAsync($"api/{Controller}/CreateOrUpdate", httpContent);

            // The result is deserialized from the response body, not taken from the argument
            // passed in. Failure returns null.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<StoreSettingsModel>();

            HandleErrorMessages(response);
            return null;
        }
    }
}
