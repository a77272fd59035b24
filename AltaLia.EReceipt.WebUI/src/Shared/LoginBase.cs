/*
 * Runs the login form. On first render it subscribes to the inactivity event, calls a browser
 * script to clear local storage and blanks the credential fields. HandleLogin sends the form model
 * to the auth HTTP service. For roles other than ADMIN and SUPPORT it first checks the company's
 * license and reports an invalid one to the parent. A successful login saves the token in
 * protected local storage, requests authentication state, then signals the parent through
 * callbacks. Dispose removes the handler added on first render.
 */
namespace AltaLia.EReceipt.WebUI.Shared
{
    using Blazored.LocalStorage;

    using BlazorInputFile;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
    using Microsoft.Extensions.Http;
    using Microsoft.Extensions.Localization;
    using Microsoft.JSInterop;

    using AltaLia.EReceipt.SharedModels.Identity;
    using AltaLia.EReceipt.WebUI.Services;
    using AltaLia.EReceipt.WebUI.Services.HttpServices;
    using AltaLia.EReceipt.WebUI.Services.Interfaces;
    using AltaLia.EReceipt.WebUI.Util;

    public class LoginBase : ComponentBase, IDisposable
    {
        /// <summary>Получить\установить, нужно ли создавать клиент.</summary>
        [Parameter]
        public bool IsNeedCreateClient { get; set; }

        /// <summary>Получить\установить обратный вызов восстановления пароля.</summary>
        [Parameter]
        public EventCallback IsForgotPassword { get; set; }

        /// <summary>Изменить статус лицензии.</summary>
        [Parameter]
        public EventCallback<bool> ChangeLicenseStatus { get; set; }

        /// <summary>Восстановить кліента.</summary>
        [Parameter]
        public EventCallback RestoreClient { get; set; }

        /// <summary>Изменить локацию.</summary>
        [Parameter]
        public EventCallback ChangeLocation { get; set; }

        /// <summary>Показать сообщение подтверждения.</summary>
        [Parameter]
        public EventCallback ShowConfirmPopup { get; set; }

        /// <summary>Получить\установить, если доступно обновление.</summary>
        [Parameter]
        public EventCallback IsUpdateAvailable { get; set; }

        /// <summary>Получить\установить локализованный текст.</summary>
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        /// <summary>Получить\установить auth http службу.</summary>
        [Inject]
        protected AuthHttpService AuthHttpService { get; set; }

        /// <summary>Получить\установить управление навигацией.</summary>
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        /// <summary>Получить\установить state провайдер.</summary>
        [Inject]
        protected AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        /// <summary>Получить\установить защищенный провайдер службы хранения локальных браузеров.</summary>
        [Inject]
        protected ProtectedLocalStorage? LocalStorageService { get; set; }

        /// <summary>Получить\установить среду выполнения JavaScript.</summary>
        [Inject]
        protected IJSRuntime? IJSRuntime { get; set; }

        /// <summary>Получить\установить системную услугу.</summary>
        [Inject]
        protected ISystemService? SystemService { get; set; }

        /// <summary>Получить\установить службу компаний.</summary>
        [Inject]
        protected CompaniesService? CompaniesService { get; set; }

        /// <summary>Получить\установить службу пользователей.</summary>
        [Inject]
        protected IUserService? UserService { get; set; }

        /// <summary>Получить\установить сервис обработки ошибок.</summary>
        [Inject]
        protected IErrorMessageHandlingService? ErrorMessageHandlingService { get; set; }

        /// <summary>
        /// Получить/установить модель входа пользователя.
        /// </summary>
        protected UserLoginModel UserModel { get; set; } = new UserLoginModel();

        /// <summary>Получить\установить сообщение об ошибке.</summary>
        protected string? ErrorMessage { get; set; } = string.Empty;

        /// <summary>
        /// Получить/установить значение, которое указывает, выполняется ли вход.
        /// </summary>
        protected bool IsLogining { get; set; } = false;

        /// <summary>
        /// Получить/установить значение, которое указывает showing password.
        /// </summary>
        protected bool IsShowingPassword { get; set; } = false;

        /// <inheritdoc/>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The JS interop call runs here rather than during initialization because in
            // server-side Blazor the JS runtime is usable only after the component has rendered.
            // Subscribing only on the first render pairs with the single unsubscribe in Dispose,
            // so handlers don't accumulate.
            if (firstRender)
            {
                // Dispose removes this handler, so the subscription lasts as long as the component
                // does.
                AppState.InactiveUser += OnUserInactive;
                await IJSRuntime.InvokeVoidAsync("PRRO.ClearLocalStorage");
                // Both credential fields are cleared after the storage wipe so the form starts
                // without prefilled values.
                UserModel.UserName = null;
                UserModel.Password = null;
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>Error message timeout.</summary>
        protected async void ErrorMessageTimeout()
        {
            // A null or empty message has nothing to clear, so no delay is started.
            if (string.IsNullOrEmpty(ErrorMessage))
            {
                return;
            }

            // The message stays visible for 5000 ms before it is cleared. The re-render goes
            // through InvokeAsync because the continuation after the delay may run outside the
            // renderer's synchronization context.
            await Task.Delay(5000);
            ErrorMessage = string.Empty;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>Процедура получения пароля.</summary>
        protected void ShowPassword()
        {
            // Each call flips the flag, so two clicks return the field to hidden.
            IsShowingPassword = !IsShowingPassword;
            StateHasChanged();
        }

        /// <summary>Handle login.</summary>
        protected async void HandleLogin()
        {
            // The flag is set and rendered before the network call so the form can show progress
            // while UserLogin is awaited.
            IsLogining = true;
            await InvokeAsync(StateHasChanged);
            var tokenRes = await AuthHttpService.UserLogin(UserModel);
            // A null result means the login failed, and control goes straight to clearing the
            // flag.
            if (tokenRes != null)
            {
                // ADMIN and SUPPORT skip the license check. For other roles CompanyId must be GUID
                // text, because Guid.Parse throws on anything else.
                if (tokenRes.Role != "ADMIN" && tokenRes.Role != "SUPPORT")
                {
                    var licenseStatus = await SystemService.GetLicenseStatus(Guid.Parse(tokenRes.CompanyId));
                    if (!licenseStatus.IsValid)
                    {
                        // The parent receives the negation of IsValid, which is true here. The
                        // return leaves before the token is stored, so no session is set up.
                        await ChangeLicenseStatus.InvokeAsync(!licenseStatus.IsValid);
                        return;
                    }
                }

                // The token is stored under the key "TokenModel" before authentication state is
                // requested. The returned state is discarded.
                await LocalStorageService.SetAsync("TokenModel", tokenRes);
                _ = await AuthenticationStateProvider.GetAuthenticationStateAsync();

                // The parent is told to restore the client first and to check for updates second.
                await RestoreClient.InvokeAsync();
                await IsUpdateAvailable.InvokeAsync();
            }

            // Both the failed path and the successful path reach this reset.
            IsLogining = false;
            await InvokeAsync(StateHasChanged);
        }

        private void OnUserInactive()
        {
            // The callback task is not awaited, so the event handler returns at once.
            _ = ShowConfirmPopup.InvokeAsync();
        }

        /// <summary>Забыл пароль.</summary>
        /// <returns>A Task.</returns>
        protected async Task ForgotPassword()
        {
            await IsForgotPassword.InvokeAsync();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // This must remove the same handler that the first render added. Otherwise the event
            // would keep a reference to the disposed component.
            AppState.InactiveUser -= OnUserInactive;
        }
    }
}
