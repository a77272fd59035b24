/*
 * Lists the checkouts of the selected company together with the users and the licence status,
 * loading them once after the first render with the token kept in protected local storage. A
 * parent can force a fresh checkout list by setting the NeedToLoadCheckOut parameter, which is
 * checked after every render. Editing is handed back to the parent through the NeedToEditCheckout
 * callback. Toggling offline mode and auto cash-out calls the matching service; the offline toggle
 * then reloads the list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.CheckOut;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.SharedModels.System;
using AltaLia.EReceipt.WebUI.Services;
using AltaLia.EReceipt.WebUI.Services.Interfaces;

namespace AltaLia.EReceipt.WebUI.Shared
{
    public class CheckoutManagingBase : ComponentBase
    {
        #region Parameters
        [Parameter]
        public bool NeedToLoadCheckOut { get; set; }

        [Parameter]
        public StoreSettingsModel StoreSettings { get; set; }

        [Parameter]
        public EventCallback<CheckoutViewModel> NeedToEditCheckout { get; set; }
        #endregion

        #region DI
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        [Inject]
        protected ICheckOutService CheckOutService { get; set; }

        [Inject]
        protected IUserService UserService { get; set; }

        [Inject]
        protected ProtectedLocalStorage LocalStorageService { get; set; }

        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected IErrorMessageHandlingService ErrorMessageHandlingService { get; set; }

        [Inject]
        protected ISystemService SystemService { get; set; }

        [Inject]
        private CompaniesService Service { get; set; }

        [Inject]
        private IStoreSettingsService StoreSettingsService { get; set; }
        #endregion

        #region Properties
        protected List<CheckoutViewModel> CheckOutList { get; set; }

        protected List<UserViewModel> Users { get; set; }

        public LicenceStatusModel LicenceStatus { get; set; }

        protected bool IsCheckoutInfoLoading { get; set; }

        protected bool IsNeedToEditCheckout { get; set; }
        #endregion

        #region OnAfterRenderAsync
        /// <summary>
        /// Loading runs here rather than in initialization because protected browser storage goes
        /// through JS interop, which is only available once the component has rendered.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                IsCheckoutInfoLoading = true;
                // Renders the loading state before the awaits below, so it shows while the data is
                // fetched.
                StateHasChanged();
                var result = await LocalStorageService.GetAsync<TokenModel>("TokenModel");
                var token = result.Value;
                // A null result becomes an empty list, so the markup can iterate without null
                // checks.
                Users = await UserService.GetAll(token) ?? new();

                CheckOutList = await CheckOutService.GetAll() ?? new();

                // Needs a selected company in AppState at this point.
                LicenceStatus = await SystemService.GetLicenseStatus(Util.AppState.SelectedCompany.Id);

                // Clears the flag so the check below does not reload the list that was just
                // fetched.
                NeedToLoadCheckOut = false;
                IsCheckoutInfoLoading = false;
                StateHasChanged();
            }

            // After any later render, a true NeedToLoadCheckOut from the parent triggers a reload.
            // ReloadCheckouts resets the flag before re-rendering, so the reload happens only
            // once.
            if (NeedToLoadCheckOut)
                await ReloadCheckouts();

            await base.OnAfterRenderAsync(firstRender);
        }
        #endregion

        /// <summary>
        /// The checkbox value arrives as "True" or "False". Anything that does not parse, including
        /// null, is ignored. StoreSettings belongs to the parent and is changed in place before it
        /// is saved. A null save result reports the "update_error" key.
        /// </summary>
        protected async Task OnAutoCashOutStateChanged(ChangeEventArgs changeEventArgs)
        {
            bool isParsed = bool.TryParse(changeEventArgs.Value?.ToString(), out bool parsedValue);
            if (!isParsed) return;

            StoreSettings.IsAutoCashOutEnabled = parsedValue;

            var res = await StoreSettingsService.CreateOrUpdate(StoreSettings);
            if (res == null)
            {
                ErrorMessageHandlingService?.Invoke("update_error");
            }
        }

        public async Task ReloadCheckouts()
        {
            // The flag is reset before the fetch, so renders during the await do not start another
            // reload.
            NeedToLoadCheckOut = false;
            StateHasChanged();
            CheckOutList = await CheckOutService.GetAll() ?? new();
            // Uses InvokeAsync so the re-render runs on the renderer's context when this is called
            // from outside it.
            await InvokeAsync(StateHasChanged);
        }

        #region Private Methods
        /// <summary>
        /// A checkout with an open shift cannot be edited and shows "CheckOutInUse" instead. Any
        /// other checkout goes to the parent.
        /// </summary>
        protected async void EditCheckOut(CheckoutViewModel checkOut)
        {
            if (checkOut.IsShiftOpen)
            {
                ErrorMessageHandlingService.Invoke("CheckOutInUse");
                StateHasChanged();
                return;
            }

            await NeedToEditCheckout.InvokeAsync(checkOut);
        }

        protected async void SwitchOfflineMode(CheckoutViewModel checkOut)
        {
            // Asks for the opposite of the current manual flag: if IsManualOfflineMode is false,
            // the request is sent with Enabled true.
            var result = await CheckOutService.SwitchOfflineMode(new SwitchOfflineModeModel
            {
                FiscalNumber = checkOut.FiscalNumber,
                Enabled = !checkOut.IsManualOfflineMode,
                CompanyId = Util.AppState.SelectedCompany.Id
            });

            // Flips the local copy only on success. The reload below then replaces the whole list
            // anyway.
            if (result) checkOut.IsManualOfflineMode = !checkOut.IsManualOfflineMode;

            await ReloadCheckouts();
        }

        private void HandleChangeCheckOutStatusErrors(SharedModels.LicenseRequestModels.CheckOutStatusModel checkOutStatusModel)
        {
            // A null model falls to the default branch; Active and UnActive show
            // nothing.
            switch (checkOutStatusModel?.Status)
            {
                case SharedModels.LicenseRequestModels.Enums.CheckOutStatus.Active:
                case SharedModels.LicenseRequestModels.Enums.CheckOutStatus.UnActive:
                    break;

                case SharedModels.LicenseRequestModels.Enums.CheckOutStatus.CheckOutAlreadyActive:
                    // The message is the localized text, a space, then the value, e.g. a maximum
                    // of 3 gives "<text> 3".
                    ErrorMessageHandlingService?.Invoke($"{Localizer["checkOut_already_active"]} {checkOutStatusModel.HardwareId}");
                    break;

                case SharedModels.LicenseRequestModels.Enums.CheckOutStatus.MaximumNumberOfActiveCheckOuts:
                    ErrorMessageHandlingService?.Invoke($"{Localizer["maximum_number_of_active_checkOuts"]} {checkOutStatusModel.MaxCheckOutCount}");
                    break;

                default:
                    ErrorMessageHandlingService?.Invoke(Localizer["error_change_checkOut_status"]);
                    break;
            }
        }

        /// <summary>
        /// Only clears the flag and relies on the re-render that follows an event handler.
        /// </summary>
        protected void Close()
        {
            IsNeedToEditCheckout = false;
        }
        #endregion
    }
}
