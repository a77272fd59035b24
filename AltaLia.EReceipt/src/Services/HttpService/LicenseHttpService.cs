/*
 * Typed client for the "license" named HttpClient, with each method calling one endpoint of the
 * SideRequest controller. Most endpoint names come from nameof, so renaming such a method changes
 * the URL it calls. Results pass through the base pipeline: a transport failure yields false, 0 or
 * null, and a non-success status throws HttpResponseException. IsActiveCheckoutInCurrentDevice
 * alone builds its own request and handles its own failures.
 */
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.SharedModels.LicenseRequestModels;
using AltaLia.License.SharedModels;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.Services.HttpService
{
    public class LicenseHttpService : BaseHttpService
    {
        public LicenseHttpService(IHttpClientFactory httpClient, ILogger<LicenseHttpService> logger)
            : base(httpClient.CreateClient("license"), "SideRequest", logger)
        { }

        public async Task<bool> CreateCompany(CreateCompanyModel companyModel)
        {
            return await PostAsync<bool>(nameof(CreateCompany), companyModel);
        }

        public async Task<ResponseLicenseModel> CreateLicense(CreateLicenseModel licenseModel)
        {
            return await PostAsync<ResponseLicenseModel>(nameof(CreateLicense), licenseModel);
        }

        public async Task<bool> UpdateLicense(RequestLicenseModel licenseModel)
        {
            // Uses the non-generic PostAsync, so the result comes from the HTTP status rather than
            // a deserialised body.
            return await PostAsync(nameof(UpdateLicense), licenseModel);
        }

        public async Task<ResponseLicenseModel> GetLicenseByHardwareId(string hardwareId)
        {
            return await GetAsync<ResponseLicenseModel>(nameof(GetLicenseByHardwareId), hardwareId);
        }

        public async Task<int> CreateOrUpdateClient(CreateClientModel clientModel)
        {
            // A transport failure returns 0 here instead of throwing, through the base pipeline.
            return await PostAsync<int>(nameof(CreateOrUpdateClient), clientModel);
        }

        public async Task<bool> ChangeHardwareId(ChangeLicense changeHardwareId)
        {
            return await PostAsync<bool>(nameof(ChangeHardwareId), changeHardwareId);
        }

        public async Task<CheckOutStatusModel> SetActive(ChangeCheckOutStatusModel activeCheckout)
        {
            return await PostAsync<CheckOutStatusModel>(nameof(SetActive), activeCheckout);
        }

        public async Task<CheckOutStatusModel> SetInactive(ChangeCheckOutStatusModel inactiveCheckout)
        {
            // The endpoint name is written out because it differs from the method name, so nameof
            // cannot supply it.
            return await PostAsync<CheckOutStatusModel>("SetUnactive", inactiveCheckout);
        }

        public async Task<bool> ChangeCompanyId(ChangeCompanyId changeCompanyId)
        {
            return await PostAsync<bool>(nameof(ChangeCompanyId), changeCompanyId);
        }

        public async Task<bool> ChangeCompanyName(ChangeCompanyName changeCompanyName)
        {
            return await PostAsync<bool>(nameof(ChangeCompanyName), changeCompanyName);
        }

        public async Task<ClientResponseModel> GetClientByEmail(string email)
        {
            return await GetAsync<ClientResponseModel>(nameof(GetClientByEmail), email);
        }

        public async Task<ClientResponseModel> GetClientByLoginData(GetClientModel getClient)
        {
            return await PostAsync<ClientResponseModel>(nameof(GetClientByLoginData), getClient);
        }

        public async Task<bool> GetIsActiveClient(string id)
        {
            return await GetAsync<bool>(nameof(GetIsActiveClient), id);
        }

        public async Task<bool> ResetPassword(string email)
        {
            return await GetAsync<bool>(nameof(ResetPassword), email);
        }

        public async Task<bool> GetIsEmailConfirmed(string clientId)
        {
            return await GetAsync<bool>(nameof(GetIsEmailConfirmed), clientId);
        }

        public async Task<bool> ChangeEmailAddress(ChangeEmailModel changeEmail)
        {
            return await PostAsync<bool>(nameof(ChangeEmailAddress), changeEmail);
        }

        public async Task<bool> IsActiveCheckoutInCurrentDevice(string hardwareId, long fiscalNumber, string edrpou)
        {
            try
            {
                // Path segments run in the order fiscal number, hardware id, EDRPOU, e.g.
                // /api/SideRequest/IsCheckoutActive/42/hw1/123/.
                var url = $"/api/{Controller}/IsCheckoutActive/{fiscalNumber}/{hardwareId}/{edrpou}/";

                var result = await HttpClient.GetAsync(url);
                // A null response or a non-success status counts as active, as does any exception
                // below. The result is therefore false only when the service itself returns false.
                if (result == null || !result.IsSuccessStatusCode) return true;
                return await result.Content.ReadAsAsync<bool>();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
                return true;
            }
        }
    }
}
