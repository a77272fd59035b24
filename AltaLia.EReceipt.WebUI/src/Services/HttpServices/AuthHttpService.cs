/*
 * Sends authentication requests to the API's Auth controller and turns each reply into a token, a
 * state value or a UI notification. Each method builds a relative URL from the Controller value
 * that the base class holds, which is "Auth" here. On a failure status, the body is read as a
 * dictionary of error keys to message lists, and HandleMassages maps it to one fixed message key
 * for ErrorMessageHandling or to an AppState callback. Logout and refresh set the bearer header on
 * the shared HttpClient's default headers, so it stays in place for later requests on that client.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using Newtonsoft.Json;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices;

public class AuthHttpService : BaseHttpService
{
    private readonly ILogger<AuthHttpService> _logger;

    /// <summary>
    /// Passing "Auth" to the base constructor makes every URL here start with api/Auth/.
    /// </summary>
    public AuthHttpService(IHttpClientFactory httpClient, ILogger<AuthHttpService> logger,
        IErrorMessageHandlingService errorMessageHandling) : base(httpClient, errorMessageHandling, "Auth")
    {
        _logger = logger;
    }

    public async Task<TokenModel> UserLogin(UserLoginModel user)
    {
        var content = JsonConvert.SerializeObject(user);
        var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
        var response = await HttpClient.PostAsync($"api/{Controller}/UIlogin/", httpContent);
        // On success the body becomes a TokenModel, which goes to AppState.SetUserOnRender (only
        // if a handler is attached) before it is returned. On failure the error keys are mapped
        // with isLogin true, and null is returned.
        if (response.IsSuccessStatusCode)
        {
            var token = await response.Content.ReadAsAsync<TokenModel>();
            AppState.SetUserOnRender?.Invoke(token);
            return token;
        }

        var messages = await response.Content.ReadAsAsync<Dictionary<string, List<string>>>();
        HandleMassages(messages);
        return null;
    }

    public async void UserLogout(TokenModel token)
    {
        try
        {
            // The access token goes both into the Authorization header and, as raw text, into the
            // body of the logout POST.
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var httpContent = new StringContent(token.AccessToken, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/logout/", httpContent);
            // A 401 shows nothing. Other failures are mapped with isLogin false, so UserNotFound
            // gives logout_error_ocured instead of the login error.
            if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.Unauthorized)
            {
                var messages = await response.Content.ReadAsAsync<Dictionary<string, List<string>>>();
                HandleMassages(messages, false);
            }
        }
        catch (JSDisconnectedException ex)
        {
        }
    }

    public async Task<TokenModel> RefreshToken(TokenModel token)
    {
        HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
        // The refresh token is appended to the path: a refresh token abc gives
        // api/Auth/Refresh/abc, while the access token travels in the header.
        var response = await HttpClient.GetAsync($"api/{Controller}/Refresh/" + token.RefreshToken);

        if (response.IsSuccessStatusCode)
        {
            var newToken = await response.Content.ReadAsAsync<TokenModel>();
            return newToken;
        }

        var messages = await response.Content.ReadAsAsync<Dictionary<string, List<string>>>();
        HandleMassages(messages);
        return null;
    }

    public async Task<ApiStateModel> GetRepairStatus()
    {
        var response = await HttpClient.GetAsync($"api/{Controller}/GetApiState/");
        if (response.IsSuccessStatusCode)
        {
            var resultModel = await response.Content.ReadAsAsync<ApiStateModel>();
            return resultModel;
        }

        // This uses the base response handler, which shows nothing for a 401 and otherwise reports
        // the first error key.
        HandleErrorMessages(response);
        return null;
    }

    /// <summary>
    /// Branches are tested in order, and only the first match acts. For example, a body with
    /// UserNotFound and TokenInactive gives auth_login_error on login and logout_error_ocured on
    /// logout. ClientNotFound alone on logout falls through to other_authentication_error.
    /// InactiveAdmin, RestoringData and MovingDatabase raise AppState callbacks instead of showing
    /// a message.
    /// </summary>
    private void HandleMassages(Dictionary<string, List<string>> messages, bool isLogin = true)
    {
        if ((messages.ContainsKey("UserNotFound") || messages.ContainsKey("ClientNotFound")) & isLogin)
            ErrorMessageHandling.Invoke("auth_login_error");
        else if (messages.ContainsKey("UserNotFound") && !isLogin)
            ErrorMessageHandling.Invoke("logout_error_ocured");
        else if (messages.ContainsKey("TokenInactive"))
            ErrorMessageHandling.Invoke("token_inactive_error");
        else if (messages.ContainsKey("RefreshTokenInvalid"))
            ErrorMessageHandling.Invoke("refreshToken_invalid_error");
        else if (messages.ContainsKey("InactiveAdmin"))
            AppState.InactiveUser?.Invoke();
        else if (messages.ContainsKey("InactiveUser"))
            ErrorMessageHandling.Invoke("unactive_user_error");
        else if (messages.ContainsKey("IncorrectAdminLogin"))
            ErrorMessageHandling.Invoke("IncorrectAdminLogin");
        else if (messages.ContainsKey("RestoringData"))
            AppState.AppStateStatusChanged?.Invoke();
        else if (messages.ContainsKey("MovingDatabase"))
            AppState.AppStateStatusChanged?.Invoke();
        else
            ErrorMessageHandling.Invoke("other_authentication_error");
    }
}
