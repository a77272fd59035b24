/*
 * Backs a popup that changes a user's password by sending UserUpdateModel for the user
 * UserUpdateId to IUserService.Update, together with the TokenModel read from protected browser
 * local storage under the key "TokenModel". On success the parent is asked to close the popup. On
 * a false result or an exception a localized message is put in ErrorMessage and the component
 * re-renders. Two flags toggle whether the password and confirmation fields are shown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using Newtonsoft.Json;

namespace AltaLia.EReceipt.WebUI.Shared.Popups;
public class ChangePasswordBase : ComponentBase
{
    [Parameter] public UserUpdateModel UserUpdateModel { get; set; }
    [Parameter] public Guid UserUpdateId { get; set; }
    [Parameter] public EventCallback ClosePopup { get; set; }
    [Inject] protected IUserService UserService { get; set; }
    [Inject] protected IStringLocalizer<App> Localizer { get; set; }
    [Inject] protected ProtectedLocalStorage LocalStorageService { get; set; }
    [Inject] private ILogger<ChangePasswordBase> Logger { get; set; }

    protected string ErrorMessage { get; set; }
    protected bool IsShowingPassword { get; set; }
    protected bool IsShowingConfirmPassword { get; set; }

    /// <summary>
    /// Declared async void, so callers cannot await it; every outcome is reported through
    /// ErrorMessage and StateHasChanged rather than a return value.
    /// </summary>
    protected async void HandlePasswordUpdate()
    {
        if (string.IsNullOrEmpty(UserUpdateModel.Password) || string.IsNullOrEmpty(UserUpdateModel.Password))
            return;
        try
        {
            // The stored token is read again on each attempt and passed to Update with the id and
            // model.
            var result = await LocalStorageService.GetAsync<TokenModel>("TokenModel");
            var token = result.Value;
            var isUpdated = await UserService.Update(UserUpdateId, UserUpdateModel, token);
            if (!isUpdated)
            {
                ErrorMessage = Localizer["update_user_error"].Value;
                StateHasChanged();
                return;
            }

            Close();
        }
        catch (Exception exc)
        {
            // Logs the exception at Debug level as indented JSON, then uses its message as the
            // localizer key for the text shown to the user.
            Logger.LogDebug("[AppState Exception - " + exc.Source.ToUpper() + "] " + (exc.TargetSite?.ToString() ?? " ") +
               "  " + JsonConvert.SerializeObject(exc, Newtonsoft.Json.Formatting.Indented));
            ErrorMessage = Localizer[exc.Message].Value;
            StateHasChanged();
        }
    }

    protected void ShowPassword()
    {
        IsShowingPassword = !IsShowingPassword;
        StateHasChanged();
    }

    protected void ShowConfirmPassword()
    {
        IsShowingConfirmPassword = !IsShowingConfirmPassword;
        StateHasChanged();
    }

    protected void KeyboardEventHandler(KeyboardEventArgs args)
    {
        if (args.Key == "Escape")
            Close();
    }

    protected void Close()
    {
        ClosePopup.InvokeAsync();
    }
}
