/*
 * Backs the Blazor form that creates a PRRO for the company in AppState.SelectedCompany. On start
 * it reads the access token from protected browser storage, loads that company's certificates and
 * fills the tax-department and top-level territory lists. Picking a certificate, or having exactly
 * one, sets the form's serial number, loads business units and opens the import popup. The user's
 * answer goes to UserRequest, which either swaps in server defaults or just closes the popup. The
 * territory dropdowns cascade region, district, gromada, city and city region, each writing its
 * result into the shared CreatePrroForm.
 */
using System.Linq;
using System.Threading.Tasks;
using AltaLia.Prro.Core.Settings;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Documents.Models.XmlForms;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Localization;
using System;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using System.Collections.Generic;
using AltaLia.Prro.Documents.Models.KATOTTG;
using AltaLia.EReceipt.SharedModels.Documents;

namespace AltaLia.EReceipt.WebUI.Pages
{
    public class CreatePrroFormBase : ComponentBase
    {
        #region Services

        [Inject] protected IStringLocalizer<App> Localizer { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected DocumentsHttpService DocumentsHttpService { get; set; }
        [Inject] protected CertHttpService CertHttpService { get; set; }
        [Inject] protected ProtectedLocalStorage ProtectedBrowserStorage { get; set; }
        [Inject] protected IUserService UserService { get; set; }
        [Inject] protected IErrorMessageHandlingService ErrorHandlingService { get; set; }
        #endregion

        #region Fields
        protected bool IsHeaderFilled { get; set; }
        /// <summary>
        /// Recomputed on every read. It is null when no loaded region has a Code equal to the
        /// form's RegionCode, for example before Regions is filled.
        /// </summary>
        protected Region SelectedRegion => Regions.FirstOrDefault(s => s.Code == CreatePrroForm.RegionCode);
        protected List<CertificateViewModel> Certificates { get; set; }
        protected List<BusinessUnitEntity> BusinessUnitEntities { get; set; }
        protected List<KATOTTGItem> KATOTTGRegion { get; set; }
        protected List<KATOTTGItem> KatottgDistrict { get; set; }
        protected List<KATOTTGItem> KATOTTGGromada { get; set; }

        /// <summary>
        /// Each holds the Code of the item picked at its level and is looked up in that level's own
        /// list by the matching change handler.
        /// </summary>
        protected string SelectedKATOTTGDistrict { get; set; }
        protected string SelectedKATOTTGRegion { get; set; }
        protected string SelectedKATOTTGGromada { get; set; }

        /// <summary>
        /// Set whenever a serial number is chosen and cleared only by Close, including every path
        /// through UserRequest.
        /// </summary>
        protected bool IsNeedToShowImportInformationPopup { get; set; }
        protected string ErrorMessages { get; set; }

        protected List<KATOTTGItem> KATOTTGCites { get; set; }
        protected string SelectedKATOTTGCity { get; set; }
        protected List<KATOTTGItem> KATOTTGCityRegion { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// The serial number is stored before the await so UserRequest can read it once the popup
        /// answers. Business units are reloaded for each newly picked certificate.
        /// </summary>
        protected async Task OnCertificateSelectedChanged(ChangeEventArgs eventArgs)
        {
            CreatePrroForm.SerialNumber = eventArgs.Value.ToString();
            IsNeedToShowImportInformationPopup = true;

            BusinessUnitEntities = await UserService.GetBusinessUnits(CreatePrroForm.SerialNumber);

            StateHasChanged();
        }
        protected void OnRegionSelectedChanged(ChangeEventArgs eventArgs)
        {
            // int.Parse throws a FormatException if the option value is not an integer string,
            // such as an empty placeholder.
            CreatePrroForm.RegionCode = int.Parse(eventArgs.Value.ToString());
            StateHasChanged();
        }
        protected void OnDepartmentSelectedChanged(ChangeEventArgs eventArgs)
        {
            // Stores the department choice as the form's numeric DistrictCode. int.Parse throws on
            // the same inputs as the region handler.
            CreatePrroForm.DistrictCode = int.Parse(eventArgs.Value.ToString());
            StateHasChanged();
        }
        protected void Close()
        {
            IsNeedToShowImportInformationPopup = false;

            StateHasChanged();
        }

        /// <summary>
        /// Each territory level either loads the next level's children or, for a leaf, stores its
        /// code as the form's KATOTTG. Only the list one level down is replaced, except that a new
        /// region clears every deeper list, selection and the form's KATOTTG.
        /// </summary>
        protected async Task OnSelectedKATOTTGRegionChange(ChangeEventArgs e)
        {
            SelectedKATOTTGRegion = e.Value.ToString();
            KatottgDistrict = null;
            KATOTTGGromada = null;
            KATOTTGCites = null;
            KATOTTGCityRegion = null;
            SelectedKATOTTGDistrict = null;
            SelectedKATOTTGGromada = null;
            SelectedKATOTTGCity = null;
            CreatePrroForm.KATOTTG = null;

            var item = KATOTTGRegion.FirstOrDefault(x => x.Code == SelectedKATOTTGRegion);

            // A positive ChildrenCount means the region is not a leaf, so its districts are
            // fetched by the region's code. A leaf region becomes the form's KATOTTG directly.
            if (item.ChildrenCount > 0)
            {
                KatottgDistrict = await DocumentsHttpService.GetKATOTTGByParentId(item.Code);
                StateHasChanged();
            }
            else
            {
                CreatePrroForm.KATOTTG = item.Code;
                return;
            }
        }

        protected async Task OnSelectedKATOTTGDistrictChange(ChangeEventArgs e)
        {
            SelectedKATOTTGDistrict = e.Value.ToString();

            // The code is matched against KatottgDistrict, so this handler needs a region with
            // children to have filled that list first.
            var item = KatottgDistrict.FirstOrDefault(x => x.Code == SelectedKATOTTGDistrict);

            if (item.ChildrenCount > 0)
            {
                KATOTTGGromada = await DocumentsHttpService.GetKATOTTGByParentId(item.Code);
                StateHasChanged();
            }
            else
            {
                CreatePrroForm.KATOTTG = item.Code;
                return;
            }
        }

        /// <summary>
        /// A false answer only closes the popup. A true answer asks the server for default form
        /// data for the selected company and serial number. With no data it reports the error
        /// through ErrorHandlingService and closes. With data it replaces the whole form.
        /// </summary>
        protected async Task UserRequest(bool answer)
        {
            if (answer)
            {
                var dataPrroForm = await DocumentsHttpService.GetDefaultPrroFormData(AppState.SelectedCompany.Id, CreatePrroForm.SerialNumber);
                if (dataPrroForm is null)
                {
                    ErrorMessages = "Даних не знайдено";
                    ErrorHandlingService.Invoke(ErrorMessages);
                    Close();
                    return;
                }
                // Serial number and company are copied from the current form so the chosen
                // certificate and company survive the replacement.
                var prro = new ExtendedCreatePrroForm(dataPrroForm)
                {
                    SerialNumber = CreatePrroForm.SerialNumber,
                    CompanyId = CreatePrroForm.CompanyId
                };
                // Replacing the reference discards every other value already entered on the old
                // form, including any KATOTTG picked so far.
                CreatePrroForm = prro;
            }

            Close();
        }
        protected async Task OnSelectedKATOTTGGromadaChange(ChangeEventArgs e)
        {
            SelectedKATOTTGGromada = e.Value.ToString();

            var item = KATOTTGGromada.FirstOrDefault(x => x.Code == SelectedKATOTTGGromada);

            // Same rule as the levels above: children load the city list, and a leaf sets the
            // form's KATOTTG.
            if (item.ChildrenCount > 0)
            {
                KATOTTGCites = await DocumentsHttpService.GetKATOTTGByParentId(item.Code);
                StateHasChanged();
            }
            else
            {
                CreatePrroForm.KATOTTG = item.Code;
                return;
            }
        }

        protected async Task OnSelectedKATOTTGCityChange(ChangeEventArgs e)
        {
            SelectedKATOTTGCity = e.Value.ToString();

            var item = KATOTTGCites.FirstOrDefault(x => x.Code == SelectedKATOTTGCity);

            // City regions are the deepest list loaded here. A city without children is itself
            // stored as the KATOTTG.
            if (item.ChildrenCount > 0)
            {
                KATOTTGCityRegion = await DocumentsHttpService.GetKATOTTGByParentId(item.Code);
                StateHasChanged();
            }
            else
            {
                CreatePrroForm.KATOTTG = item.Code;
                return;
            }
        }
        protected override async Task OnInitializedAsync()
        {
            // The token is read from protected storage under the key "TokenModel". Its access
            // token authorises the certificate request.
            var token = await ProtectedBrowserStorage.GetAsync<SharedModels.Identity.TokenModel>("TokenModel");
            Certificates = (await CertHttpService.GetAll(token.Value.AccessToken, AppState.SelectedCompany.Id.ToString())).ToList();
            // CompanyId is set here, so UserRequest can copy it onto a replacement form later.
            CreatePrroForm.CompanyId = AppState.SelectedCompany.Id;

            // With exactly one certificate it is chosen automatically, as
            // OnCertificateSelectedChanged would. With none or several the user picks one from the
            // list.
            if (Certificates.Count == 1)
            {
                CreatePrroForm.SerialNumber = Certificates.First().SerialNumber;
                IsNeedToShowImportInformationPopup = true;
                BusinessUnitEntities = await UserService.GetBusinessUnits(CreatePrroForm.SerialNumber);
            }

            // Regions feeds SelectedRegion, and KATOTTGRegion is the list
            // OnSelectedKATOTTGRegionChange searches.
            Regions = await DocumentsHttpService.GetTaxDepartments();
            KATOTTGRegion = await DocumentsHttpService.GetRegionKATOTTG();

            await base.OnInitializedAsync();
        }

        protected void OnHeaderFilled()
        {
            // Only raises the flag and re-renders. Nothing in this class clears it.
            IsHeaderFilled = true;
            StateHasChanged();
        }

        #endregion

        /// <summary>
        /// Created up front so the handlers and OnInitializedAsync can write into it before any
        /// server data arrives.
        /// </summary>
        protected ExtendedCreatePrroForm CreatePrroForm { get; set; } = new();

        /// <summary>
        /// Starts empty rather than null, so SelectedRegion can be read before the departments
        /// load.
        /// </summary>
        protected List<Region> Regions { get; set; } = new();

    }
}
