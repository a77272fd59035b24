/*
 * Fetches certificate state records for the signed-in user by reading the TokenModel from
 * protected browser storage and passing its access token to the HTTP service.
 */
using AltaLia.EReceipt.SharedModels.Certificates.State;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;

namespace AltaLia.EReceipt.WebUI.Services
{
    public class CertificateStateService:ICertificateStateService
    {
        private readonly CertificateStateHttpService _certificateStateHttpService;
        private readonly ProtectedLocalStorage _protectedLocalStorage;
        
        public CertificateStateService(CertificateStateHttpService certificateStateHttpService, ProtectedLocalStorage protectedLocalStorage)
        {
            _certificateStateHttpService = certificateStateHttpService;
            _protectedLocalStorage = protectedLocalStorage;
        }
        
        public async Task<List<CertificateStateModel>> GetCertificatesState()
        {
            // Nothing here catches exceptions, unlike most certificate calls, so a failed storage
            // read or HTTP request reaches the caller as an exception rather than an empty list.
            var tokenStorageResult = await _protectedLocalStorage.GetAsync<TokenModel>("TokenModel");
            var token = tokenStorageResult.Value;
            return await _certificateStateHttpService.GetCertificatesState(token.AccessToken);
        }
    }
}
