/*
 * Wraps the checkout HTTP calls for the selected company. Each method reads the TokenModel from
 * protected browser storage, passes the whole model rather than just the access token to the HTTP
 * service, and turns any exception into an empty list, null or false. A missing token is thrown as
 * an ArgumentException only so that the catch block turns it into that same failure value, so
 * callers cannot tell an access problem from an empty or failed result.
 */
using AltaLia.EReceipt.SharedModels.CheckOut;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using AltaLia.EReceipt.WebUI.Util;
using System.Security.Claims;
using AltaLia.EReceipt.SharedModels.LicenseRequestModels;

namespace AltaLia.EReceipt.WebUI.Services
{
    public class CheckOutService : ICheckOutService
    {
        private readonly CheckOutHttpService _checkOutHttpService;
        private readonly ILogger<CheckOutService> _logger;
        private readonly ProtectedLocalStorage _localStorageService;
        public CheckOutService(CheckOutHttpService checkOutHttpService,ILogger<CheckOutService> logger,ProtectedLocalStorage localStorageService)
        {
            _checkOutHttpService = checkOutHttpService;
            _logger = logger;
            _localStorageService = localStorageService;
        }

        /// <summary>
        /// Retrieves a list of check outs.
        /// </summary>
        /// <returns>The list of check outs.</returns>
        public async Task<List<CheckoutViewModel>> GetAll()
        {
            try
            {
                // With no company or company id selected, an empty list is returned before storage
                // is read, so no request goes out until a company is chosen.
                var company = AppState.SelectedCompany;
                if (company?.Id == null)
                    return new List<CheckoutViewModel>();

                var tokenStorageResult = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = tokenStorageResult.Value ?? throw new ArgumentException("user_access_error");

                return await _checkOutHttpService.GetAll(token, AppState.SelectedCompany.Id.ToString());
            }
            catch (Exception)
            {
                // An empty list here looks the same as a company that has no checkouts.
                return new List<CheckoutViewModel>();
            }
        }

        /// <summary>
        /// Changes the status of a checkout.
        /// </summary>
        /// <param name="fiscalNumber">The fiscal number of the checkout.</param>
        /// <param name="isActive">The new active status of the checkout.</param>
        /// <returns>The updated checkout status model.</returns>
        public async Task<CheckOutStatusModel?> ChangeCheckOutStatus(long fiscalNumber, bool isActive)
        {
            try
            {
                var tokenStorageResult = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = tokenStorageResult.Value ?? throw new ArgumentException("user_access_error");

                // CompanyId is read from AppState.SelectedCompany with no null check, so with no
                // company selected the property access throws and the catch returns null.
                var changeCheckOutStatus = new ChangeCheckOutStatus
                {
                    FiscalNumber = fiscalNumber,
                    IsActive = isActive,
                    CompanyId = AppState.SelectedCompany.Id
                };

                // A null result therefore covers a missing token, no selected company and any
                // exception from the request.
                return await _checkOutHttpService.ChangeCheckOutStatus(changeCheckOutStatus, token);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Switches the offline mode.
        /// </summary>
        /// <param name="switchOfflineMode">The switch offline mode model.</param>
        /// <returns>True if the switch is successful, otherwise false.</returns>
        public async Task<bool> SwitchOfflineMode(SwitchOfflineModeModel switchOfflineMode)
        {
            try
            {
                var tokenStorageResult = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = tokenStorageResult.Value ?? throw new ArgumentException("user_access_error");

                // The model is forwarded unchanged; this method adds only the token lookup and the
                // exception-to-false conversion.
                return await _checkOutHttpService.SwitchOfflineMode(switchOfflineMode, token);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Switches the testing mode.
        /// </summary>
        /// <param name="switchOfflineMode">The switch offline mode model.</param>
        /// <returns>True if the switch is successful, otherwise false.</returns>
        public async Task<bool> SwitchTestingMode(SwitchOfflineModeModel switchOfflineMode)
        {
            try
            {
                var tokenStorageResult = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = tokenStorageResult.Value ?? throw new ArgumentException("user_access_error");

                // Takes the same SwitchOfflineModeModel as SwitchOfflineMode but calls the HTTP
                // service's testing-mode method, so one model type carries both switches.
                return await _checkOutHttpService.SwitchTestingMode(switchOfflineMode, token);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
