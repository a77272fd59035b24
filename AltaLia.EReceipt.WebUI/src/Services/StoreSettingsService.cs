/*
 * Reads and saves the store settings of the selected company through StoreSettingsHttpService,
 * handing it the whole TokenModel loaded from protected local storage. Both methods throw
 * "user_access_error" when no token is stored, then catch it along with any other failure and
 * return null, so null is returned for every error.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using System;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Services;
public class StoreSettingsService : IStoreSettingsService
{
    private readonly StoreSettingsHttpService _storeSettingsHttpService;
    private readonly ILogger<StoreSettingsService> _logger;
    private readonly ProtectedLocalStorage _localStorageService;

    public StoreSettingsService(StoreSettingsHttpService storeSettingsHttpService,
                                ILogger<StoreSettingsService> logger,
                                ProtectedLocalStorage localStorageService)
    {
        _storeSettingsHttpService = storeSettingsHttpService;
        _logger = logger;
        _localStorageService = localStorageService;
    }

    public async Task<StoreSettingsModel> CreateOrUpdate(StoreSettingsModel storeSettings)
    {
        try
        {
            var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var token = result.Value;
            // A null Value means nothing is stored under the key.
            if (token == null) throw new ArgumentException("user_access_error");
            // Overwrites whatever CompanyId the caller set. The caller's own object is changed,
            // since the same instance is sent on.
            storeSettings.CompanyId = AppState.SelectedCompany.Id;

            return await _storeSettingsHttpService.CreateOrUpdate(storeSettings, token);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public async Task<StoreSettingsModel> Get()
    {
        try
        {
            var result = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var token = result.Value;
            if (token == null) throw new ArgumentException("user_access_error");

            // The company comes only from AppState, so settings are always fetched for the
            // currently selected company.
            return await _storeSettingsHttpService.Get(AppState.SelectedCompany.Id, token);
        }
        catch (Exception ex)
        {
            return null;
        }
    }
}
