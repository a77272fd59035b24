using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.Interfaces;

namespace AltaLia.EReceipt.WebUI.Pages
{
    /// <summary>
    /// Code-behind for the user's edit page: the user is loaded with Get, saved with Update or
    /// deleted after the Confirm popup, and either goes back to the users list.
    /// </summary>
    public class EditUserBase : ComponentBase
    {
        [Parameter] public Guid UserId { get; set; }

        [Inject] protected IStringLocalizer<App> Localizer { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IUserService UserService { get; set; }
        [Inject] protected ProtectedLocalStorage LocalStorage { get; set; }

        /// <summary>
        /// Made from the loaded user, so the key, default register and tax symbols go back unchanged.
        /// </summary>
        protected UserUpdateModel UserUpdateModel { get; set; }
        protected string ErrorMessage { get; set; } = string.Empty;
        protected bool IsNeedToConfirmDelete { get; set; }

        protected override async Task OnInitializedAsync()
        {
            var token = (await LocalStorage.GetAsync<TokenModel>("TokenModel")).Value;
            var user = await UserService.Get(UserId, token);
            // The footer shows why the user could not be loaded.
            if (user == null)
            {
                NavigateBack();
                return;
            }

            UserUpdateModel = new UserUpdateModel(user);
        }

        protected async Task HandleUserUpdate()
        {
            var token = (await LocalStorage.GetAsync<TokenModel>("TokenModel")).Value;
            if (await UserService.Update(UserId, UserUpdateModel, token))
                NavigateBack();
            else
                ErrorMessage = Localizer["update_user_error"].Value;
        }

        protected async Task DeleteRequest(bool isConfirmed)
        {
            IsNeedToConfirmDelete = false;
            if (isConfirmed && await UserService.Delete(UserId))
                NavigateBack();
        }

        protected void NavigateBack()
        {
            NavigationManager.NavigateTo("/usersmanagement", false, false);
        }
    }
}
