/*
 * Backs a popup for one checkout that lets the user toggle its active state, testing mode and
 * manual offline mode through ICheckOutService. Each toggle sends the opposite of the current flag
 * and flips the local CheckoutViewModel flag only when the service reports success. It then asks
 * the parent to reload its checkout list through ReloadCheckouts. Failures of the active-state
 * change are reported through IErrorMessageHandlingService with localized text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.CheckOut;
using AltaLia.EReceipt.SharedModels.LicenseRequestModels;
using AltaLia.EReceipt.SharedModels.LicenseRequestModels.Enums;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class CheckoutPopupBase : ComponentBase
    {
        [Parameter] public CheckoutViewModel CheckoutViewModel { get; set; }
        [Parameter] public EventCallback ClosePopup { get; set; }
        [Parameter] public EventCallback ReloadCheckouts { get; set; }

        [Inject] public IStringLocalizer<App> Localizer { get; set; }
        [Inject] public IErrorMessageHandlingService ErrorMessageHandlingService { get; set; }

        [Inject] private ICheckOutService CheckoutService { get; set; }

        protected async Task SwitchCheckoutActive()
        {
            // A checkout with an open shift is not switched: the user gets the CheckOutInUse
            // message, and neither the service nor ReloadCheckouts is called.
            if (CheckoutViewModel.IsShiftOpen)
            {
                ErrorMessageHandlingService.Invoke("CheckOutInUse");
                StateHasChanged();
                return;
            }
            var checkOutStatusModel = await CheckoutService.ChangeCheckOutStatus(CheckoutViewModel.FiscalNumber, !CheckoutViewModel.IsActive);
            // Only the Active and UnActive results count as success; anything else, null
            // included, leaves IsActive unchanged.
            var receiptAccessStatus = checkOutStatusModel?.Status == CheckOutStatus.Active || checkOutStatusModel?.Status == CheckOutStatus.UnActive;
            if (receiptAccessStatus) CheckoutViewModel.IsActive = !CheckoutViewModel.IsActive;
            HandleChangeCheckOutStatusErrors(checkOutStatusModel);
            await ReloadCheckouts.InvokeAsync();
        }
        /// <summary>
        /// Maps each failure status to a localized message, appending the hardware id or the
        /// maximum checkout count where the status carries one. A null model or any unlisted status
        /// gets the generic error text.
        /// </summary>
        private void HandleChangeCheckOutStatusErrors(CheckOutStatusModel checkOutStatusModel)
        {
            switch(checkOutStatusModel?.Status)
            {
                // The two success statuses show no message.
                case CheckOutStatus.UnActive:
                case CheckOutStatus.Active:
                    break;
                case CheckOutStatus.CheckOutAlreadyActive:
                    ErrorMessageHandlingService?.Invoke($"{Localizer["checkOut_already_active"]} {checkOutStatusModel.HardwareId}");
                    break;
                case CheckOutStatus.MaximumNumberOfActiveCheckOuts:
                    ErrorMessageHandlingService?.Invoke($"{Localizer["maximum_number_of_active_checkOuts"]} {checkOutStatusModel.MaxCheckOutCount}");
                    break;
                default:
                    ErrorMessageHandlingService?.Invoke(Localizer["error_change_checkOut_status"]);
                    break;

            }
        }
        /// <summary>
        /// Sends the inverted testing flag for the company selected in AppState. On a false result
        /// the local flag stays as it was, but the list is still reloaded.
        /// </summary>
        protected async Task SwitchTestingMode()
        {
            var result = await CheckoutService.SwitchTestingMode(new SwitchOfflineModeModel
            {
                FiscalNumber = CheckoutViewModel.FiscalNumber,
                Enabled = !CheckoutViewModel.IsTestingMode,
                CompanyId = AppState.SelectedCompany.Id
            });
            if (result) CheckoutViewModel.IsTestingMode = !CheckoutViewModel.IsTestingMode;
            await ReloadCheckouts.InvokeAsync();
        }

        /// <summary>
        /// Follows the same pattern as SwitchTestingMode for the manual offline flag; both requests
        /// are built as SwitchOfflineModeModel.
        /// </summary>
        protected async Task SwitchOfflineMode()
        {
            var result = await CheckoutService.SwitchOfflineMode(new SwitchOfflineModeModel
            {
                FiscalNumber = CheckoutViewModel.FiscalNumber,
                Enabled = !CheckoutViewModel.IsManualOfflineMode,
                CompanyId = AppState.SelectedCompany.Id
            });

            if (result) CheckoutViewModel.IsManualOfflineMode = !CheckoutViewModel.IsManualOfflineMode;
            await ReloadCheckouts.InvokeAsync();
        }

        protected async Task Close() { await ClosePopup.InvokeAsync(); }
    }
}
