/*
 * Shows the selected company's users with a flag for whether the fiscal server is unreachable, and
 * opens a password popup or an edit page for one user. LoadUsers runs at start and again each time
 * AppState.OnChangeSelectedCompany fires; the subscription made in OnInitializedAsync is removed
 * in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;

namespace AltaLia.EReceipt.WebUI.Pages
{
    /// <summary>
    /// Code-behind for the list of the company's users: who is active, whose shift is open and
    /// whether the tax server answers, with a popup to change a user's password.
    /// </summary>
    public class UsersManagingBase : ComponentBase, IDisposable
    {
        [Inject] protected IStringLocalizer<App> Localizer { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IUserService UserService { get; set; }
        [Inject] protected ICheckOnlineService CheckOnlineService { get; set; }

        protected List<UserViewModel> Users { get; set; }
        protected string ErrorMessage { get; set; } = string.Empty;
        protected bool IsOffline { get; set; }

        protected bool IsNeedToChangePassword { get; set; }
        protected Guid? UserUpdateId { get; set; }
        protected UserUpdateModel UserUpdateModel { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Removed in Dispose.
            AppState.OnChangeSelectedCompany += OnChangeSelectedCompany;
            await LoadUsers();
        }

        private async Task LoadUsers()
        {
            // Users is null while the fetch runs. Afterwards it is always a list: a null result
            // becomes an empty list plus the localized loading error.
            Users = null;
            var users = await UserService.GetAll();
            ErrorMessage = users == null ? Localizer["users_loading_error"].Value : string.Empty;
            // The offline check runs even when the user fetch failed.
            IsOffline = await CheckOnlineService.IsOffline();
            Users = users ?? new List<UserViewModel>();
        }

        /// <summary>
        /// Red once the certificate has expired, orange in its last month.
        /// </summary>
        protected string LabelStyle(DateTime validTo)
        {
            // Example: validTo a day ago gives red; 20 days ahead gives orange; two months ahead
            // gives an empty style.
            if (validTo <= DateTime.Now)
                return "color: #c62828;";

            return validTo <= DateTime.Now.AddMonths(1) ? "color: #e65100;" : string.Empty;
        }

        protected void ShowChangePassword(UserViewModel user)
        {
            UserUpdateId = user.Id;
            // The popup edits a new model built from this user, and UserUpdateId keeps which user
            // it is for.
            UserUpdateModel = new UserUpdateModel(user);
            IsNeedToChangePassword = true;
        }

        /// <summary>
        /// Opens the user's edit page.
        /// </summary>
        protected void NavigateTo(UserViewModel user)
        {
            NavigationManager.NavigateTo($"/edit-user/{user.Id}", false, false);
        }

        protected void ClosePopup()
        {
            // The user id and model stay set until the next ShowChangePassword overwrites them.
            IsNeedToChangePassword = false;
        }

        private async Task OnChangeSelectedCompany()
        {
            // The event comes from the static AppState, so the reload and re-render are marshalled
            // onto the component's dispatcher.
            await InvokeAsync(async () =>
            {
                await LoadUsers();
                StateHasChanged();
            });
        }

        public void Dispose()
        {
            // Without this, the static delegate would keep this component alive and reload it
            // after disposal.
            AppState.OnChangeSelectedCompany -= OnChangeSelectedCompany;
        }
    }
}
