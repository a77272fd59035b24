/*
 * Wraps the checkout endpoints: listing a company's checkouts, changing a checkout's status, and
 * switching offline and testing modes. Each call takes the bearer token from a TokenModel and sets
 * it on the client's default headers. It then either reads a JSON result or reports through
 * HandleErrorMessages before returning null or false. POST bodies are the given model serialized
 * with Json.NET as UTF-8 application/json.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using AltaLia.EReceipt.SharedModels.CheckOut;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.LicenseRequestModels;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using Newtonsoft.Json;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class CheckOutHttpService : BaseHttpService
    {
        public CheckOutHttpService(System.Net.Http.IHttpClientFactory httpClient, IErrorMessageHandlingService errorMessageHandling) 
            : base(httpClient, errorMessageHandling, "CheckOut")
        {
        }

        public async Task<List<CheckoutViewModel>> GetAll(TokenModel token, string companyId)
        {
            // AccessToken is read directly, so a null token throws before any request is sent; the
            // same holds for every method here.
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var response = await HttpClient.GetAsync($"api/{Controller}/GetAll/{companyId}");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<CheckoutViewModel>>();

            HandleErrorMessages(response);
            return null;
        }
        /// <summary>
        /// Returns the server's status model, or null once the error has been handed to the
        /// handler.
        /// </summary>
        public async Task<CheckOutStatusModel> ChangeCheckOutStatus(ChangeCheckOutStatus changeCheckOutStatus, TokenModel token)
        {
            var obj = JsonConvert.SerializeObject(changeCheckOutStatus);
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            System.Net.Http.HttpContent httpContent = new System.Net.Http.StringContent(obj, System.Text.Encoding.UTF8, "application/json");

            var response = await HttpClient.PostAsync($"api/{Controller}/ChangeCheckOutStatus/", httpContent);
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<CheckOutStatusModel>();
            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// The result is only whether the status code was 2xx; the body is never read. False comes
        /// back only after the error handler has been started, so it is the same as returning false
        /// directly.
        /// </summary>
        public async Task<bool> SwitchOfflineMode(SwitchOfflineModeModel switchOfflineModeModel, TokenModel token)
        {
            var jsonContent = JsonConvert.SerializeObject(switchOfflineModeModel);
            HttpContent httpContent = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/SwitchOfflineMode",
                httpContent);

            if (response.IsSuccessStatusCode)
                return response.IsSuccessStatusCode;
            HandleErrorMessages(response);
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Takes the same SwitchOfflineModeModel as SwitchOfflineMode and differs only in the route
        /// it posts to; success is judged the same way.
        /// </summary>
        public async Task<bool> SwitchTestingMode(SwitchOfflineModeModel switchOfflineModeModel, TokenModel token)
        {
            var jsonContent = JsonConvert.SerializeObject(switchOfflineModeModel);
            HttpContent httpContent = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/SwitchTestingMode",
                httpContent);

            if (response.IsSuccessStatusCode)
                return response.IsSuccessStatusCode;
            HandleErrorMessages(response);
            return response.IsSuccessStatusCode;
        }
    }
}
