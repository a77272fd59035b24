/*
 * Client for the API controller named "User". Each method builds a URL under api/{Controller} on
 * the inherited HttpClient, sends bodies as UTF-8 JSON serialized with Newtonsoft, and reads
 * successful bodies with ReadAsAsync. Methods that take a token first put it into
 * HttpClient.DefaultRequestHeaders.Authorization, where it remains for later requests through that
 * client until replaced. Failures go to the inherited HandleErrorMessages as a fixed key, the raw
 * response or an error map, and the method then returns false or null.
 */
using AltaLia.EReceipt.SharedModels.Client;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using AltaLia.EReceipt.SharedModels.Identity;
using Newtonsoft.Json;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.EReceipt.WebUI.Services.Interfaces;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class UserHttpService: BaseHttpService
    {
        /// <summary>
        /// "User" is passed to the base as the controller name that every URL below inserts through
        /// Controller.
        /// </summary>
        public UserHttpService(IHttpClientFactory httpClient,IErrorMessageHandlingService errorMessageHandling) : base(httpClient, errorMessageHandling, "User")
        {
        }

        private static async Task<Dictionary<string, List<string>>> ReadErrorMessages(HttpResponseMessage response)
        {
            // Only an unsupported content type or malformed JSON falls back to an empty map. Any
            // other exception raised while reading propagates to the caller.
            try
            {
                // The null-coalescing fallback covers a body that deserializes to null, such as
                // the JSON literal null.
                return await response.Content.ReadAsAsync<Dictionary<string, List<string>>>()
                       ?? new Dictionary<string, List<string>>();
            }
            catch (Exception ex) when (ex is UnsupportedMediaTypeException || ex is JsonException)
            {
                return new Dictionary<string, List<string>>();
            }
        }

        /// <summary>
        /// On failure, Create reports a headline key first and then every message in the map. For
        /// example, a body {"CertificateNotExist":[...]} reports certificate_not_exist and then
        /// that map. A plain-text body reports error_creating_user and then an empty map.
        /// </summary>
        public async Task<bool> Create(CashierCreateModel userCreateModel, TokenModel token)
        {
            var content = JsonConvert.SerializeObject(userCreateModel);
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);

            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/Create/", httpContent);
            if (response.IsSuccessStatusCode) return response.IsSuccessStatusCode;
            // Failed responses are read as a map of error key to messages; a body that is not such
            // a map is read as an empty map.
            var messages = await ReadErrorMessages(response);
            HandleErrorMessages(messages.ContainsKey("CertificateNotExist")
                ? "certificate_not_exist"
                : "error_creating_user");
            HandleErrorMessages(messages);
            return false;
        }

        /// <summary>
        /// Returns null rather than an empty list on failure, so callers can tell a failed request
        /// apart from a company with no users.
        /// </summary>
        public async Task<List<UserViewModel>> GetAll(TokenModel token, Guid companyId)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);

            var response = await HttpClient.GetAsync($"api/{Controller}/GetAll/{companyId}");
            if (response.IsSuccessStatusCode) return await response.Content.ReadAsAsync<List<UserViewModel>>();

            HandleErrorMessages(response);
            return null;
        }
        public async Task<UserViewModel> Get(Guid userId, TokenModel token)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);

            var response = await HttpClient.GetAsync($"api/{Controller}/Get/{userId}");
            if (response.IsSuccessStatusCode) return await response.Content.ReadAsAsync<UserViewModel>();
            HandleErrorMessages(response);
            return null;
        }
        /// <summary>
        /// Any failure status, whatever its body, is reported as certificate_import_error and
        /// yields null.
        /// </summary>
        public async Task<CashierCreateModel> GetUserCreateInfo(GetUserInfo getUserInfo, TokenModel token)
        {
            var content = JsonConvert.SerializeObject(getUserInfo);
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);

            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/GetUserInfo/", httpContent);
            if (response.IsSuccessStatusCode) return await response.Content.ReadAsAsync<CashierCreateModel>();
            HandleErrorMessages("certificate_import_error");
            return null;
        }

        /// <summary>
        /// No token is set here. The request carries whatever Authorization header the client
        /// already holds, or none.
        /// </summary>
        public async Task<bool> CreateClient(CreateClientModel createClientModel)
        {
            var content = JsonConvert.SerializeObject(createClientModel);

            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/CreateClient/", httpContent);
            if (response.IsSuccessStatusCode) return response.IsSuccessStatusCode;
            var messages = await ReadErrorMessages(response);
            HandleErrorMessages(messages);
            // A RestoreData key turns a failed status into true, after its messages have already
            // been passed to HandleErrorMessages.
            if (messages.ContainsKey("RestoreData")) return true;
            // This line is reached only when the status was a failure, so it returns false.
            return response.IsSuccessStatusCode;
        }
        /// <summary>
        /// Sends a GET with no body and no token of its own. The outcome is the success status, and
        /// failures are reported from the response.
        /// </summary>
        public async Task<bool> ResetPassword()
        {

            var response = await HttpClient.GetAsync($"api/{Controller}/ResetPassword");
            if (response.IsSuccessStatusCode) return response.IsSuccessStatusCode;
            HandleErrorMessages(response);
            return response.IsSuccessStatusCode;
        }
        public async Task<bool> ResendConfirmationEmail(RecipientAddress resendMailModel)
        {
            var content = JsonConvert.SerializeObject(resendMailModel);

            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/ResendConfirmationEmail/", httpContent);
            if (response.IsSuccessStatusCode) return true;

            HandleErrorMessages(response);
            return false;
        }
        /// <summary>
        /// Returns null on failure after reporting it, so callers must check for null before
        /// reading the address.
        /// </summary>
        public async Task<RecipientAddress> GetAdminEmail()
        {
            var response = await HttpClient.GetAsync($"api/{Controller}/GetAdminEmail");
            if (response.IsSuccessStatusCode) return await response.Content.ReadAsAsync<RecipientAddress>();

            HandleErrorMessages(response);
            return null;
        }
        /// <summary>
        /// Uses the same request body and the same single failure key as GetUserCreateInfo,
        /// whatever the server's reason was.
        /// </summary>
        public async Task<List<BusinessUnitEntity>> GetBusinessUnits(GetUserInfo getUserInfo, TokenModel token)
        {
            var content = JsonConvert.SerializeObject(getUserInfo);
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);

            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/GetBusinessUnits/", httpContent);
            if (response.IsSuccessStatusCode) return await response.Content.ReadAsAsync<List<BusinessUnitEntity>>();
            HandleErrorMessages("certificate_import_error");
            return null;
        }

        public async Task<bool> Update(Guid userId,UserUpdateModel userUpdateModel, TokenModel token)
        {
            var content = JsonConvert.SerializeObject(userUpdateModel);
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            var response = await HttpClient.PatchAsync($"api/{Controller}/Update/{userId}", httpContent);
            if (response.IsSuccessStatusCode) return response.IsSuccessStatusCode;
            var messages = await ReadErrorMessages(response);
            // Keys are checked in this fixed order and only the first match is reported. A map
            // with both UserNotFound and CertificateNotFound yields user_not_found, and an empty
            // map yields user_update_error. UserAlreadyExist is passed on under its own name.
            if (messages.ContainsKey("UserNotFound"))
                HandleErrorMessages("user_not_found");
            else if (messages.ContainsKey("UserAlreadyExist"))
                HandleErrorMessages("UserAlreadyExist");
            else if (messages.ContainsKey("UserNotHaveCertificate"))
                HandleErrorMessages("user_not_have_certificate");
            else if (messages.ContainsKey("CertificateNotFound"))
                HandleErrorMessages("certificate_not_found");
            else
                HandleErrorMessages("user_update_error");
            // This line is reached only after a failure status, so the result is false.
            return response.IsSuccessStatusCode;
        }
        public async Task<bool> Delete(Guid userId,TokenModel token)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);

            var response = await HttpClient.DeleteAsync($"api/{Controller}/Delete/{userId}");
            if (response.IsSuccessStatusCode) return response.IsSuccessStatusCode;
            var messages = await ReadErrorMessages(response);
            // Only a UserNotFound key produces a message. Any other failure returns false with
            // nothing reported.
            if (messages.ContainsKey("UserNotFound"))
                HandleErrorMessages("user_not_exist");
            return response.IsSuccessStatusCode;
        }
        public async Task<bool> UpdateVersion(string version)
        {
            // Serializing a bare string produces a JSON string literal, so abc is sent as "abc"
            // with the quotes included.
            var content = JsonConvert.SerializeObject(version);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/UpdateVersion/", httpContent);
            // A failure status returns false without a message. Otherwise the body is read as a
            // JSON boolean and returned.
            if (!response.IsSuccessStatusCode) return false;
            var result = await response.Content.ReadAsAsync<bool>();
            return result;
        }

        public async Task<bool> CheckIfAdminAvailable()
        {
            var response = await HttpClient.GetAsync($"api/{Controller}/CheckIfAdminAvailable/");
            // False here means either that the request failed or that the server answered false;
            // the two cases cannot be told apart.
            if (!response.IsSuccessStatusCode) return false;
            var result = await response.Content.ReadAsAsync<bool>();
            return result;
        }

        public async Task<bool> GetIsEmailConfirmed(TokenModel token)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var response = await HttpClient.GetAsync($"api/{Controller}/GetIsEmailConfirmed/");
            // The token is set first because this query is made for the caller's own account.
            if (!response.IsSuccessStatusCode) return false;
            var result = await response.Content.ReadAsAsync<bool>();
            return result;
        }

        public async Task<bool> ChangeEmailAddress(string email, TokenModel token)
        {
            // The email is sent as a JSON string literal, as in UpdateVersion. A true result needs
            // both a success status and a true body.
            var content = JsonConvert.SerializeObject(email);
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/ChangeEmailAddress/", httpContent);
            if (!response.IsSuccessStatusCode) return false;
            var result = await response.Content.ReadAsAsync<bool>();
            return result;
        }
    }
}
