/*
 * Backs the licence settings panel. It gets this machine's hardware id, lets the user copy it, and
 * opens a dialog that uploads a licence form for the selected company. The hardware id is cached
 * in protected local storage under "hardware_id" and fetched from SystemService only when the
 * cache is empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.WebUI.Services;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using AltaLia.EReceipt.SharedModels.System;
using AltaLia.EReceipt.WebUI.Util;

namespace AltaLia.EReceipt.WebUI.Shared
{
    public class LicenseSettingsBase : ComponentBase
    {
        #region DI
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        [Inject]
        protected IStoreSettingsService StoreSettingsService { get; set; }

        [Inject]
        protected ProtectedLocalStorage LocalStorageService { get; set; }

        [Inject]
        protected ISystemService SystemService { get; set; }

        [Inject]
        protected ClipboardService ClipboardService { get; set; }

        [Inject]
        protected CompaniesService Service { get; set; }
        #endregion

        #region Properties
        protected bool IsNeedToAddLicence { get; set; }

        /// <summary>
        /// The licence request: the checkout count asked for the selected company
        /// </summary>
        protected LicenseForm LicenseForm { get; set; } = new LicenseForm();

        protected string ErrorMessage { get; set; } = string.Empty;

        /// <summary>
        /// Unique hardware Id
        /// </summary>
        protected string HardwareId { get; set; }
        #endregion

        #region OnAfterRenderAsync
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // On a first visit nothing is stored, so the id is fetched and saved. If the
                // service returns null, an empty string is saved, and the next first render
                // fetches again.
                var res = await LocalStorageService.GetAsync<string>("hardware_id");
                HardwareId = res.Value ?? string.Empty;

                if (string.IsNullOrEmpty(HardwareId))
                {
                    var hardwareId = await SystemService.GetHardwareId();

                    HardwareId = hardwareId ?? string.Empty;
                    await LocalStorageService.SetAsync("hardware_id", HardwareId);
                }

                await InvokeAsync(StateHasChanged);
            }

            await base.OnAfterRenderAsync(firstRender);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// With no hardware id, nothing is copied.
        /// </summary>
        protected async Task CopyToClipboard()
        {
            if (string.IsNullOrEmpty(HardwareId)) return;

            await ClipboardService.WriteTextAsync(HardwareId);
        }

        /// <summary>
        /// Toggles the upload dialog.
        /// </summary>
        protected void AddingLicenceFile()
        {
            IsNeedToAddLicence = !IsNeedToAddLicence;
            StateHasChanged();
        }

        protected async Task SendLicenseRequest()
        {
            // The company id is taken from AppState just before sending, so the request uses the
            // company selected at that moment.
            LicenseForm.CompanyId = AppState.SelectedCompany.Id;
            var result = await SystemService.UploadLicense(LicenseForm);
            // A refusal of the licence server keeps the dialog open and shows it there.
            ErrorMessage = result ? string.Empty : Localizer["ErrorChangeLicense"].Value;
            LicenceImporeted(result);
        }

        /// <summary>
        /// Success (true) closes the dialog by setting IsNeedToAddLicence to false. Failure leaves
        /// it open.
        /// </summary>
        protected void LicenceImporeted(bool result)
        {
            IsNeedToAddLicence = !result;

            StateHasChanged();
        }
        #endregion
    }
}
