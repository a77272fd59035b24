/*
 * Wraps the certificate endpoints of the back-end API for the web UI: creating a certificate,
 * reading business units from a private key, validating, listing, fetching, reloading and deleting
 * keys, and reading CA and hardware key provider lists. Each call builds a route under
 * api/{Controller}/ and usually sets the caller's bearer token on the client's default headers
 * first. It then sends the request and, on a 2xx status, deserializes the body or simply returns
 * true. On failure most calls hand the response to the overridden HandleErrorMessages and return
 * false or null, while validation reports the raw body text and returns a status value instead.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using AltaLia.EReceipt.SharedModels.Certificates.Create;
using AltaLia.EReceipt.SharedModels.Certificates.Enums;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.PrivateKey;
using Newtonsoft.Json;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    /// <summary>
    /// Every token-setting call writes to HttpClient.DefaultRequestHeaders, so the token stays on
    /// the client and is also sent by later calls that set none, such as GetCmpInfo.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
    public class CertHttpService : BaseHttpService
    {
        public CertHttpService(IHttpClientFactory httpClient, IErrorMessageHandlingService errorMessageHandling) 
            : base(httpClient, errorMessageHandling, "Certificates")
        {
        }

        /// <summary>
        /// Posts the model as multipart form data to Create/{companyId}. It returns true on any 2xx
        /// status without reading the body, and otherwise starts the error handler and returns
        /// false.
        /// </summary>
        public async Task<bool> CreateCertificate(CertificateCreateSendModel createCertificateModel, string companyId,
            string accessToken)
        {
            var httpContent = createCertificateModel.ToMultipartFormDataContent();

            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/Create/{companyId}", httpContent);

            if (response.IsSuccessStatusCode)
                return response.IsSuccessStatusCode;

            HandleErrorMessages(response);
            return false;
        }

        /// <summary>
        /// Sends the same multipart model as CreateCertificate, but to a route with no company id,
        /// and reads back the business units the server finds for the key. It returns null on
        /// failure, so callers must check the result before use.
        /// </summary>
        public async Task<List<BusinessUnitEntity>> GetBusinessUnitsFromPrivateKey(
            CertificateCreateSendModel createCertificateModel, string accessToken)
        {
            var httpContent = createCertificateModel.ToMultipartFormDataContent();

            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/GetBusinessUnitsFromPrivateKey/", httpContent);

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<BusinessUnitEntity>>();

            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// Unlike the other calls, a failed validation skips the response-based override: the raw
        /// body text goes to the string overload and UnexpectedException is returned. A failed
        /// request and a server-side validation problem therefore arrive through the same enum.
        /// </summary>
        public async Task<CertificateValidationTypes.ValidationStatus> ValidateCertificate(
            CertificateCreateSendModel certificate, string accessToken)
        {
            var httpContent = certificate.ToMultipartFormDataContent();

            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.PostAsync($"api/{Controller}/Validate/",
                httpContent);
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<CertificateValidationTypes.ValidationStatus>();
            else
            {
                string message = await response.Content.ReadAsStringAsync();
                HandleErrorMessages(message);
                return CertificateValidationTypes.ValidationStatus.UnexpectedException;
            }
        }

        public async Task<IEnumerable<CertificateViewModel>> GetAll(string accessToken, string companyId)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.GetAsync($"api/{Controller}/GetAll/{companyId}");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<IEnumerable<CertificateViewModel>>();

            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// No token is set here, so the request carries whatever Authorization default header the
        /// client already holds, or none.
        /// </summary>
        public async Task<List<CASettings>> GetCmpInfo()
        {
            var response = await HttpClient.GetAsync($"api/{Controller}/CmpInfo/");

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<CASettings>>();

            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// Like GetCmpInfo, this sets no token of its own and returns null after reporting a
        /// failure.
        /// </summary>
        public async Task<List<KeyProvider>> GetHardwareKeyProviders()
        {
            var response = await HttpClient.GetAsync($"api/{Controller}/HardwareKeyProviders/");

            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<KeyProvider>>();

            HandleErrorMessages(response);
            return null;
        }
        /// <summary>
        /// Looks up one private key by the serial number placed in the path; null means the request
        /// failed.
        /// </summary>
        public async Task<PrivateKeyEntity> Get(string serialNumber, string accessToken)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.GetAsync($"api/{Controller}/Get/{serialNumber}");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<PrivateKeyEntity>();
            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// Unlike CreateCertificate, success here returns the bool the server writes in the body,
        /// so a 2xx reply carrying false still yields false.
        /// </summary>
        public async Task<bool> Delete(string serialNumber, System.Guid companyId, string accessToken)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await HttpClient.DeleteAsync($"api/{Controller}/Delete/{serialNumber}/{companyId}");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<bool>();
            HandleErrorMessages(response);
            return false;
        }


        public async Task<bool> ReloadPrivateKeyInformation(string serialNumber, System.Guid companyId, string accessToken)
        {
            // Serializing a plain string gives a quoted JSON string literal, e.g. ABC123 becomes
            // "ABC123", and that literal is the whole request body.
            var jsonContent = JsonConvert.SerializeObject(serialNumber);
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            HttpContent httpContent = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/ReloadPrivateKeyInformation/{companyId}", httpContent);
            if (response.IsSuccessStatusCode)
            {
                // Only a 200 OK body is read and passed to ErrorMessageHandling.Invoke; any other
                // 2xx, e.g. 204, returns true without reading the body.
                if(response.StatusCode == HttpStatusCode.OK)
                {
                    var stringResponse = await response.Content.ReadAsStringAsync();
                    ErrorMessageHandling.Invoke(stringResponse);
                }
                return true;
            }
            HandleErrorMessages(response);
            return false;
        }

        /// <summary>
        /// Declared async void, so callers return their false or null before this method finishes
        /// reading the body and reporting.
        /// </summary>
        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        protected override async void HandleErrorMessages(HttpResponseMessage response)
        {
            try
            {
                // Expects a JSON object mapping names to message lists. A null response or content
                // makes the await throw, as does a body that will not deserialize, and both cases
                // end in the catch below.
                var errorMessages = await response?.Content?.ReadAsAsync<Dictionary<string, List<string>>>();
                if (errorMessages != null)
                {
                    // A certificate date error is reported as one text built from the first
                    // "Error", "DateFrom" and "DateTo" entries, each on its own line because
                    // AppendLine is used. If any of those keys is absent, the indexer throws and
                    // the catch reports that exception's message instead.
                    if (errorMessages.ContainsKey("CertificateErrorDateFrom"))
                    {
                        var errorDescription = new StringBuilder();
                        var keys = errorMessages.Keys.ToArray();
                        // The key list passed on gains one extra item, the first error text. For
                        // example, a body with exactly the keys CertificateErrorDateFrom, Error,
                        // DateFrom and DateTo gives five entries.
                        keys = keys.Append(errorMessages["Error"].FirstOrDefault()).ToArray();
                        errorDescription.AppendLine(errorMessages["Error"].FirstOrDefault());
                        errorDescription.AppendLine(" - (DateFrom: ");
                        errorDescription.AppendLine(errorMessages["DateFrom"].FirstOrDefault());
                        errorDescription.AppendLine(", DateTo: ");
                        errorDescription.AppendLine(errorMessages["DateTo"].FirstOrDefault());
                        errorDescription.AppendLine(")");
                        ErrorMessageHandling.Invoke(errorDescription.ToString(), keys);
                    }
                    else
                    {
                        // Error bodies without the date key go to the base handler's dictionary
                        // overload.
                        base.HandleErrorMessages(errorMessages);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while reading or formatting falls back to the string overload with
                // the exception's message.
                HandleErrorMessages(ex.Message);
            }
        }
    }
}
