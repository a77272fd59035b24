using AltaLia.EReceipt.SharedModels.Certificates.Create;
using AltaLia.EReceipt.SharedModels.Certificates.Enums;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.PrivateKey;
using AltaLia.EReceipt.SharedModels.Certificates.State;

namespace AltaLia.EReceipt.WebUI.Services
{
    /// <summary>
    /// Each call reads the token from protected browser storage under the "TokenModel" key and
    /// targets AppState.SelectedCompany, so a company must be selected before the company-scoped
    /// calls.
    /// </summary>
    public class CertificateService : ICertificateService
    {
        private readonly CertHttpService _certHttpService;
        private readonly ProtectedLocalStorage _localStorageService;

        public CertificateService(CertHttpService certHttpService, ProtectedLocalStorage localStorageService)
        {
            _certHttpService = certHttpService;
            _localStorageService = localStorageService;
        }

        /// <summary>
        /// Creates a new certificate.
        /// </summary>
        /// <param name="createCertificateModel">The certificate creation model.</param>
        /// <returns>True if the certificate is created, otherwise false.</returns>
        public async Task<bool> CreateCertificate(CertificateCreateSendModel createCertificateModel)
        {
            try
            {
                var tokenStorageResult = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = tokenStorageResult.Value;            
                // A missing token or an unselected company throws here and is caught below, so
                // callers see false rather than an exception.
                var result = await _certHttpService.CreateCertificate(createCertificateModel, AppState.SelectedCompany.Id.ToString(), token.AccessToken);
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieves a list of business units from a private key.
        /// </summary>
        /// <param name="createCertificateModel">The certificate creation model.</param>
        /// <returns>The list of business units.</returns>
        public async Task<List<BusinessUnitEntity>> GetBusinessUnitsFromPrivateKey(CertificateCreateSendModel createCertificateModel)
        {
            try
            {
                var tokenStorageResult = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = tokenStorageResult.Value;
                var result = await _certHttpService.GetBusinessUnitsFromPrivateKey(createCertificateModel, token.AccessToken);
                // A null result from the HTTP layer becomes an empty list, so callers can
                // enumerate the result without a null check.
                return result ?? new List<BusinessUnitEntity>();
            }
            catch (Exception)
            {
                return new List<BusinessUnitEntity>();
            }
        }

        /// <summary>
        /// Validates a certificate.
        /// </summary>
        /// <param name="certificate">The certificate to validate.</param>
        /// <returns>The validation status of the certificate.</returns>
        public async Task<CertificateValidationTypes.ValidationStatus> ValidateCertificate(CertificateCreateSendModel certificate)
        {
            // This method has no try/catch, so a missing token, a null storage value or an HTTP
            // failure reaches the caller as an exception.
            var tokenStorageResult = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var token = tokenStorageResult.Value;
            var result = await _certHttpService.ValidateCertificate(certificate, token.AccessToken);
            return result;
        }


        /// <summary>
        /// Retrieves a list of all certificates.
        /// </summary>
        /// <returns>The list of certificates.</returns>
        public async Task<List<CertificateViewModel>> GetAllCertificates()
        {
            try
            {
                var company = AppState.SelectedCompany;
                // With no company selected, this returns an empty list before reading the token,
                // so no request is sent.
                if (company?.Id == null)
                    return new List<CertificateViewModel>();

                var tokenStorageResult = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = tokenStorageResult.Value;
                var result = await _certHttpService.GetAll(token.AccessToken, AppState.SelectedCompany.Id.ToString());
                // The result is copied into a new list, and null becomes empty.
                return result?.ToList() ?? new List<CertificateViewModel>();
            }
            catch (Exception)
            {
                return new List<CertificateViewModel>();
            }
        }

        /// <summary>
        /// Retrieves a certificate by serial number.
        /// </summary>
        /// <param name="serialNumber">The serial number of the certificate.</param>
        /// <returns>The certificate, if found; otherwise, null.</returns>
        public async Task<PrivateKeyEntity> GetCertificate(string serialNumber)
        {
            try
            {
                var tokenStorageResult = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = tokenStorageResult.Value;
                // Any failure, including a missing token, returns null, which callers cannot tell
                // apart from "not found".
                return await _certHttpService.Get(serialNumber, token.AccessToken);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes a certificate by serial number.
        /// </summary>
        /// <param name="serialNumber">The serial number of the certificate to delete.</param>
        /// <returns>True if the certificate is deleted, otherwise false.</returns>
        public async Task<bool> DeleteCertificate(string serialNumber)
        {
            try
            {
                var tokenStorageResult = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = tokenStorageResult.Value;
                // Deleting needs a selected company; without one, the null reference is caught and
                // false is returned.
                return await _certHttpService.Delete(serialNumber, AppState.SelectedCompany.Id, token.AccessToken);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieves a list of available certificate authority (CA) settings.
        /// </summary>
        /// <returns>The list of CA settings.</returns>
        public async Task<List<CASettings>> GetCmpInfo()
        {
            try
            {
                // These two lookups send no token, so they are the only calls here that work
                // without a stored token.
                var result = await _certHttpService.GetCmpInfo();
                return result ?? new List<CASettings>();
            }
            catch (Exception)
            { 
                return new List<CASettings>();
            }
        }

        /// <summary>
        /// Retrieves a list of available hardware key providers.
        /// </summary>
        /// <returns>The list of key providers.</returns>
        public async Task<List<KeyProvider>> GetHardwareKeyProviders()
        {
            try
            {
                var result = await _certHttpService.GetHardwareKeyProviders();
                return result ?? new List<KeyProvider>();
            }
            catch (Exception)
            {
                return new List<KeyProvider>();
            }
        }

        /// <summary>
        /// Reloads certificate's private key information.
        /// </summary>
        /// <param name="serialNumber">The certificate's serial number.</param>
        /// <returns>True if the private key information is reloaded, otherwise false.</returns>
        public async Task<bool> ReloadPrivateKeyInformation(string serialNumber)
        {
            // This method has no try/catch, so a missing token or company throws to the caller
            // instead of returning false.
            var tokenStorageResult = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var token = tokenStorageResult.Value;
            var result = await _certHttpService.ReloadPrivateKeyInformation(serialNumber, AppState.SelectedCompany.Id, token.AccessToken);
            return result;
        }
    }
}
