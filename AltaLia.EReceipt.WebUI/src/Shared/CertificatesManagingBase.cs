/*
 * Lists the current user's certificates and passes delete and reload requests up to the parent.
 * Certificates load after the first render and again after any render in which
 * NeedToLoadCertificates is true; the flag is then cleared. A null list from the service becomes
 * an empty list. Deletion is refused while a user holding that certificate has an open shift.
 * CheckCertificateValidity turns the status flags into a style name for each row.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Shared
{
    public class CertificatesManagingBase : ComponentBase
    {
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }
        [Inject]
        protected ICertificateService CertificateService { get; set; }
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected IUserService UserService { get; set; }
        [Inject]
        protected IErrorMessageHandlingService ErrorMessageHandlingService { get; set; }

        [Parameter]
        public EventCallback CloseStoreSettings { get; set; }
        [Parameter]
        public EventCallback<string> NeedDeleteCertificate { get; set; }
        [Parameter]
        public EventCallback<string> NeedToReloadPrivateKeyInformation { get; set; }
        [Parameter]
        public bool NeedToLoadCertificates { get; set; }

        protected List<CertificateViewModel> Certificates { get; set; }
        protected bool IsNeedToDeleteCertificate { get; set; }
        protected bool IsCertificatesLoading { get; set; }

        /// <summary>
        /// Loading here, after render, lets the loading state appear first. Clearing
        /// NeedToLoadCertificates keeps the re-renders started by StateHasChanged from loading
        /// again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender || NeedToLoadCertificates)
            {
                IsCertificatesLoading = true;
                StateHasChanged();
                List<CertificateViewModel> certificates = await CertificateService.GetAllCertificates();
                Certificates = certificates ?? new List<CertificateViewModel>();
                NeedToLoadCertificates = false;
                IsCertificatesLoading = false;
                StateHasChanged();
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Keeps the loading indicator on for as long as the parent's reload callback is running.
        /// </summary>
        protected async Task ReloadPrivateKeyInformation(string serialNumber)
        {
            IsCertificatesLoading = true;
            StateHasChanged();

            await NeedToReloadPrivateKeyInformation.InvokeAsync(serialNumber);

            IsCertificatesLoading = false;
            StateHasChanged();
        }

        /// <summary>
        /// Walks every CertificateStatus value in ascending numeric order, the order Enum.GetValues
        /// returns. Each flag contained in the status overwrites the result, so when several of the
        /// three known flags are set, the numerically highest one wins. If none of them matches,
        /// the result is an empty string.
        /// </summary>
        protected string CheckCertificateValidity(CertificateViewModel certificate)
        {
            string status = String.Empty;
            foreach (CertificateStatus flag in Enum.GetValues(typeof(CertificateStatus)))
            {
                if ((certificate.CertificateStatus & flag) == flag)
                {
                    switch (flag)
                    {
                        case CertificateStatus.Ok:
                            status = "active";
                            break;
                        case CertificateStatus.LicenceUpdateRequired:
                            status = "licence-update";
                            break;
                        case CertificateStatus.DateInvalid:
                            status = "inactive";
                            break;
                    }
                }
            }
            return status;
        }

        protected async void DeleteCertificate(string serialNumber)
        {
            // Fetches every user and blocks the delete if any of them both holds this serial
            // number as CertificateId and has a shift open.
            var users = await UserService.GetAll();
            var user = users.FirstOrDefault(s => s.CertificateId == serialNumber && s.IsShiftOpen);
            if (user != null)
            {
                ErrorMessageHandlingService.Invoke("CheckOutInUse");
                StateHasChanged();
                return;
            }

            // The parent handles the actual delete; the local flag is set only after its callback
            // has finished.
            await NeedDeleteCertificate.InvokeAsync(serialNumber);
            IsNeedToDeleteCertificate = true;
            StateHasChanged();
        }
        /// <summary>
        /// Asks the parent to close the store settings, then navigates within the app without
        /// forcing a full page load and without replacing the history entry.
        /// </summary>
        protected void NavigateTo(string uri)
        {
            CloseStoreSettings.InvokeAsync();
            NavigationManager.NavigateTo(uri, false, false);
        }
    }
}
