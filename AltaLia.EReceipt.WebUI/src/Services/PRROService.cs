/*
 * Wraps the PRRO receipt-restore calls of PRROHttpService. Before every request it reads the
 * signed-in user's TokenModel from protected browser local storage under the key "TokenModel" and
 * passes the whole model on. RestoreReceipts turns every failure, including a missing token, into
 * false. GetRestoreStatus lets most exceptions reach its caller and retries once only when the
 * message is "Unauthorized".
 */
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.PRRO;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.Prro.Core.Models;
using System;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Services
{
    public class PRROService : IPRROService
    {
        private readonly PRROHttpService _prroHttpService;
        private readonly ILogger<PRROService> _logger;
        private readonly ProtectedLocalStorage _localStorageService;

        public PRROService(PRROHttpService prroHttpService,
                           ILogger<PRROService> logger,
                           ProtectedLocalStorage localStorageService)
        {
            _prroHttpService = prroHttpService;
            _logger = logger;
            _localStorageService = localStorageService;
        }

        public async Task<bool> RestoreReceipts(RestoreReceipts restoreReceiptModel)
        {
            try
            {
                var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = result.Value;
                // GetAsync leaves Value null when nothing is stored under the key. The
                // ArgumentException thrown here is caught just below and not logged, so the caller
                // only sees false.
                if (token == null)
                {
                    _logger.LogDebug("[fail] - (UserService - RestoreReceipts) - User access error");
                    throw new ArgumentException("user_access_error");
                }
                return await _prroHttpService.RestoreReceipts(restoreReceiptModel, token);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<ProgressStatusModel> GetRestoreStatus()
        {
            try
            {
                var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = result.Value;
                if (token == null)
                {
                    _logger.LogDebug("[fail] - (UserService - GetRestoreStatus) - User access error");
                    throw new ArgumentException("user_access_error");
                }
                return await _prroHttpService.GetRestoreStatus(token);
            }
            catch (Exception ex) when (ex.Message == "Unauthorized")
            {
                // Reached only when the first attempt failed with the message "Unauthorized", so
                // the "user_access_error" thrown above is not retried and goes to the caller. The
                // token is read again, so any value written to storage since the first read is
                // used. This second call sits outside any try, so its exceptions propagate.
                var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = result.Value;
                return await _prroHttpService.GetRestoreStatus(token);
            }
        }
    }
}
