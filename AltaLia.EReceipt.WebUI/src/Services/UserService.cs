/*
 * Wraps UserHttpService for the UI and supplies the bearer token and the selected company's Id.
 * The token either comes from the caller or is read from protected browser storage under the key
 * "TokenModel". Create, both GetUserCreateInfo and GetBusinessUnits, Get, both GetAll overloads
 * and Update catch every exception and return a fallback: false, null or an empty list. The
 * remaining methods (Delete, UpdateVersion, CheckIfAdminAvailable, GetIsEmailConfirmed,
 * ChangeEmailAddress and the last four pass-throughs) let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Server;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.SharedModels.Client;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Dto.BusinessUnit;

namespace AltaLia.EReceipt.WebUI.Services;

public class UserService : IUserService
{
    private readonly ILogger<UserService> _logger;
    private readonly ProtectedLocalStorage _localStorageService;
    private readonly UserHttpService _userHttpService;

    public UserService(UserHttpService userHttpService, ILogger<UserService> logger,
        ProtectedLocalStorage localStorageService)
    {
        _userHttpService = userHttpService;
        _logger = logger;
        _localStorageService = localStorageService;
    }

    public async Task<bool> Create(CashierCreateModel userCreateModel, TokenModel token)
    {
        try
        {
            // These ArgumentExceptions are caught below, so a null model or token yields false,
            // and the message text never leaves this method.
            if (userCreateModel == null) throw new ArgumentException("user_data_equals_null");
            if (token == null) throw new ArgumentException("user_access_error");
            // Any CompanyId the caller set is overwritten with the selected company's Id. If no
            // company is selected, the resulting exception is caught and the method returns false.
            userCreateModel.CompanyId = AppState.SelectedCompany.Id;
            var result = await _userHttpService.Create(userCreateModel, token);
            return result;
        }
        catch (Exception ex)
        {
            return false;
        }
    }
    
    public async Task<CashierCreateModel> GetUserCreateInfo(string certificateId)
    {
        try
        {
            // GetAsync yields a result whose Value is null when nothing is stored under the key,
            // so the null check turns a missing token into the caught exception. Any storage read
            // failure is caught the same way, and null is returned.
            var token = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var jwtToken = token.Value;
            if (jwtToken == null) throw new ArgumentException("user_access_error");
            var result = await _userHttpService.GetUserCreateInfo(new GetUserInfo
            {
                PrivateKeyId = certificateId,
                CompanyId = AppState.SelectedCompany.Id,
            }, jwtToken);
            return result;
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public async Task<List<BusinessUnitEntity>> GetBusinessUnits(string certificateId)
    {
        try
        {
            // This follows the same token lookup as GetUserCreateInfo, but every failure yields an
            // empty list instead of null.
            var token = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var jwtToken = token.Value;
            if (jwtToken == null) throw new ArgumentException("user_access_error");
            var result = await _userHttpService.GetBusinessUnits(new GetUserInfo
            {
                PrivateKeyId = certificateId,
                CompanyId = AppState.SelectedCompany.Id,
            }, jwtToken);
            return result;
        }
        catch (Exception ex)
        {
            return new List<BusinessUnitEntity>();
        }
    }
    
    public async Task<UserViewModel> Get(Guid userId, TokenModel token)
    {
        try
        {
            if (token == null) throw new ArgumentException("user_access_error");
            var result = await _userHttpService.Get(userId, token);
            return result;
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public async Task<List<UserViewModel>> GetAll(TokenModel token)
    {
        try
        {
            if (token == null) throw new ArgumentException("user_access_error");
            var result = await _userHttpService.GetAll(token, AppState.SelectedCompany.Id);
            return result;
        }
        catch (Exception ex)
        {
            return new List<UserViewModel>();
        }
    }

    public async Task<List<UserViewModel>> GetAll()
    {
        try
        {
            // This behaves like the overload above, except that the token comes from storage. A
            // missing token yields an empty list.
            var token = await _localStorageService.GetAsync<TokenModel>("TokenModel");
            var jwtToken = token.Value;
            if (jwtToken == null) throw new ArgumentException("user_access_error");
            var result = await _userHttpService.GetAll(jwtToken, AppState.SelectedCompany.Id);
            return result;
        }
        catch (Exception ex)
        {
            return new List<UserViewModel>();
        }
    }

    public async Task<UserViewModel> GetUserView(TokenModel token)
    {
        // A null token or a null UserName gives an empty UserViewModel with default fields rather
        // than null. Either way the result is already complete, so nothing actually waits.
        if (token?.UserName != null)
            return await Task.FromResult(new UserViewModel
            {
                Id = token.Id,
                UserName = token.UserName,
                FirstName = token.FirstName,
                LastName = token.LastName,
                JWTToken = token.AccessToken,
                RefreshToken = token.RefreshToken,
                RoleName = token.Role
            });
        return await Task.FromResult(new UserViewModel());
    }

    public async Task<bool> Update(Guid userId, UserUpdateModel userUpdateModel, TokenModel token)
    {
        try
        {
            if (userUpdateModel == null) throw new ArgumentException("user_data_equals_null");
            if (token == null) throw new ArgumentException("user_access_error");

            var result = await _userHttpService.Update(userId, userUpdateModel, token);
            return result;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    public async Task<bool> Delete(Guid userId)
    {
        // Nothing checks whether a token was stored, so a missing token reaches
        // UserHttpService.Delete as null. Exceptions are not caught here.
        var token = await _localStorageService.GetAsync<TokenModel>("TokenModel");
        var jwtToken = token.Value;
        var result = await _userHttpService.Delete(userId, jwtToken);
        return result;
    }

    public async Task<bool> UpdateVersion(string version)
    {
        // UpdaterService.StartUpdate calls this after an update to report the newly read version.
        var result = await _userHttpService.UpdateVersion(version);
        return result;
    }

    public async Task<bool> CheckIfAdminAvailable()
    {
        var result = await _userHttpService.CheckIfAdminAvailable();
        return result;
    }

    public async Task<bool> GetIsEmailConfirmed()
    {
        var token = await _localStorageService.GetAsync<TokenModel>("TokenModel");
        var jwtToken = token.Value;
        // Unlike the guarded methods above, this ArgumentException is not caught and reaches the
        // caller.
        if (jwtToken == null) throw new ArgumentException("user_access_error");
        var result = await _userHttpService.GetIsEmailConfirmed(jwtToken);
        return result;
    }

    public async Task<bool> ChangeEmailAddress(string email)
    {
        var token = await _localStorageService.GetAsync<TokenModel>("TokenModel");
        var jwtToken = token.Value;
        // A missing stored token throws to the caller here as well.
        if (jwtToken == null) throw new ArgumentException("user_access_error");
        var result = await _userHttpService.ChangeEmailAddress(email, jwtToken);
        return result;
    }

    public async Task<bool> CreateClient(CreateClientModel createClientModel)
    {
        return await _userHttpService.CreateClient(createClientModel);
    }

    public async Task<bool> ResendConfirmationEmail(RecipientAddress resendEmailModel)
    {
        return await _userHttpService.ResendConfirmationEmail(resendEmailModel);
    }

    public async Task<RecipientAddress> GetAdminEmail()
    {
        return await _userHttpService.GetAdminEmail();
    }

    public async Task<bool> ResetPassword()
    {
        return await _userHttpService.ResetPassword();
    }
}
