/*
 * Draws the top bar: the current user, the navigation menu with its active state, and a logout
 * confirmation. It listens to location changes, AppState's selected-company change and AppState's
 * user-set event, re-rendering on each. Dispose removes all three handlers. Logoff opens the
 * confirmation, and UserRequest acts on the answer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;

namespace AltaLia.EReceipt.WebUI.Shared
{
    public class HeaderBase : ComponentBase, IDisposable
    {
        #region DI

        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        private AuthHttpService AuthHttpService { get; set; }

        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject]
        protected ProtectedLocalStorage LocalStorageService { get; set; }

        [Inject]
        private IUserService UserService { get; set; }

        [Inject]
        protected CompaniesService Companies { get; set; }
        #endregion

        #region Properties
        protected UserViewModel User { get; set; }

        protected bool IsNeedToConfirmLogout { get; set; }

        protected bool IsMenuActive { get; set; }

        protected bool DocumentControl { get; set; }

        /// <summary>
        /// True when the absolute URI contains "Documents" or "Tickets" (a case-sensitive match),
        /// or when ShowProductControl has set DocumentControl and FocusOut has not yet cleared it.
        /// </summary>
        protected bool ShowActive => NavigationManager.Uri.Contains("Documents") || NavigationManager.Uri.Contains("Tickets") || DocumentControl;

        protected string TooltipHoverClass { get; set; } = string.Empty;
        #endregion

        /// <summary>
        /// The user shown on first display comes from the token already held in protected local
        /// storage.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Util.AppState.OnChangeSelectedCompany += OnChangeSelectedCompany;
            var result = await LocalStorageService.GetAsync<TokenModel>("TokenModel");
            var token = result.Value;
            await GetUserName(token);

            NavigationManager.LocationChanged += LocationChanged;
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Re-renders on every navigation so ShowActive is recomputed for the new URI.
        /// </summary>
        private void LocationChanged(object sender, LocationChangedEventArgs e)
        {
            InvokeAsync(StateHasChanged);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // This handler is added only after the first render, unlike the two added during
                // initialization.
                Util.AppState.SetUserOnRender += SetUserOnRender;
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Runs the load on the renderer's context, because the event can be raised from elsewhere.
        /// </summary>
        private void SetUserOnRender(TokenModel token) => InvokeAsync(() => GetUserName(token));

        private async Task GetUserName(TokenModel token)
        {
            User = await UserService.GetUserView(token);            
           
            StateHasChanged();
        }       

        private async Task OnChangeSelectedCompany()
        {
            StateHasChanged();
        }

        #region Private Methods
        protected void Logoff()
        {
            IsNeedToConfirmLogout = true;
            StateHasChanged();
        }

        protected void ShowProductControl()
        {
            DocumentControl = true;
        }

        protected void FocusOut()
        {
            DocumentControl = false;
        }

        protected void ClosePopup()
        {
            IsNeedToConfirmLogout = false;
            StateHasChanged();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Closes the confirmation in both cases. Only a true answer logs out: it reads the token,
        /// makes the auth state anonymous, sends the logout with that token, clears User and goes
        /// to the root.
        /// </summary>
        protected async void UserRequest(bool answer)
        {
            IsNeedToConfirmLogout = false;

            if (answer)
            {
                var result = await LocalStorageService.GetAsync<TokenModel>("TokenModel");
                var token = result.Value;
                ((CustomAuthStateProvider)AuthenticationStateProvider)
                    .MakeUserAnonymous();
                AuthHttpService.UserLogout(token);

                User = null;

                if (NavigationManager.Uri.Length > 2)
                    NavigationManager.NavigateTo("/", false, false);

                StateHasChanged();
            }
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            NavigationManager.LocationChanged -= LocationChanged;
            Util.AppState.SetUserOnRender -= SetUserOnRender;
            Util.AppState.OnChangeSelectedCompany -= OnChangeSelectedCompany;
        }
        #endregion

        /// <summary>
        /// Closes the menu and renders that before navigating.
        /// </summary>
        protected async void NavigateTo(string path)
        {
            IsMenuActive = false;

            await InvokeAsync(StateHasChanged);

            NavigationManager.NavigateTo(path, false, false);
        }
    }
}
