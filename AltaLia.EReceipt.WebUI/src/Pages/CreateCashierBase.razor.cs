/*
 * Drives the page that builds a cashier registration form for the company selected in AppState. On
 * load it fetches that company's certificates with the stored access token, and it also fetches
 * the regions. If exactly one certificate exists, it is preselected and the user is asked whether
 * to fill the form from saved data. Choosing a certificate asks the same question, and a yes in
 * UserRequest replaces the form with the server's defaults. Cashiers are added through a popup
 * into the form's list, and SubmitCashierForm sends the whole form.
 */
using Microsoft.AspNetCore.Components;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.Prro.Documents.Models.XmlForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using AltaLia.EReceipt.SharedModels.Identity;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.SharedModels.Documents;
using AltaLia.Prro.Core.Settings;
using AltaLia.EReceipt.WebUI.Util;

namespace AltaLia.EReceipt.WebUI.Pages
{
    public class CreateCashierBase : ComponentBase
    {
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected DocumentsHttpService DocumentsHttpService { get; set; }

        [Inject]
        protected CertHttpService CertHttpService { get; set; }

        [Inject]
        protected ProtectedLocalStorage ProtectedBrowserStorage { get; set; }
        [Inject]
        protected IErrorMessageHandlingService ErrorHandlingService { get; set; }

        /// <summary>
        /// Only OnHeaderFilled sets this in this class, and nothing here clears it again.
        /// </summary>
        protected bool IsHeaderFilled { get; set; }

        /// <summary>
        /// Створюєма каса
        /// </summary>
        protected ExtendedCreateCashierForm CreateCashierForm { get; set; } = new() { CashierModels = new() };

        /// <summary>
        /// Список регіонів
        /// </summary>
        protected List<Region> Regions { get; set; }

        /// <summary>
        /// Обраний регіон
        /// </summary>
        protected Region SelectedRegion => Regions.FirstOrDefault(s => s.Code == CreateCashierForm.RegionCode);

        /// <summary>
        /// Список сертифікатів
        /// </summary>
        protected List<CertificateViewModel> Certificates { get; set; }

        /// <summary>
        /// Прапорець для відображення форми створення каси
        /// </summary>
        protected bool IsNeedToAddCashier { get; set; }
        /// <summary>
        /// Прапорець для відображення попапу в якому питаємо, чи підіймати заповнені дані.
        /// </summary>
        protected bool IsNeedToShowImportInformationPopup { get; set; }

        /// <summary>
        /// Only UserRequest sets this, and the same text is handed to ErrorHandlingService.
        /// </summary>
        protected string ErrorMessages { get; set; }


        protected void OnCertificateSelectedChanged(ChangeEventArgs eventArgs)
        {
            // Picking a certificate asks again whether to load saved data for the new serial
            // number.
            CreateCashierForm.SerialNumber = eventArgs.Value.ToString();
            IsNeedToShowImportInformationPopup = true;
            StateHasChanged();
        }
        protected void OnRegionSelectedChanged(ChangeEventArgs eventArgs)
        {
            // The option value must be the numeric code, e.g. "26" becomes 26; SelectedRegion then
            // finds the Region whose Code is 26.
            CreateCashierForm.RegionCode = int.Parse(eventArgs.Value.ToString());
            StateHasChanged();
        }
        protected void OnDepartmentSelectedChanged(ChangeEventArgs eventArgs)
        {
            // The district is kept as picked; changing the region does not reset it here.
            CreateCashierForm.DistrictCode = int.Parse(eventArgs.Value.ToString());
            StateHasChanged();
        }

        /// <summary>
        /// Обробник відповіді користувача із попапу 
        /// </summary>
        protected async Task UserRequest(bool answer)
        {
            if (answer)
            {
                // Defaults are looked up by the selected company and the chosen key serial number;
                // null means nothing is stored for that pair.
                var createCashierResult =
                    await DocumentsHttpService.GetDefaultCashierFormData(AppState.SelectedCompany.Id, CreateCashierForm.SerialNumber);

                if (createCashierResult is null)
                {
                    ErrorMessages = "Даних не знайдено";
                    ErrorHandlingService.Invoke(ErrorMessages);
                    // The form is left as it was, and Close also hides the add-cashier popup.
                    Close();
                    return;
                }
                
                // The form is replaced, not merged: only the serial number and the company id are
                // copied from the old form explicitly.
                CreateCashierForm = new ExtendedCreateCashierForm(createCashierResult)
                {
                    SerialNumber = CreateCashierForm.SerialNumber,
                    CompanyId = CreateCashierForm.CompanyId
                };
            }

            // Reached for both answers, so a no only hides the popup.
            Close();
        }
        /// <summary>
        /// Зміна прапорця відображуваного попапу
        /// </summary>
        protected void Close()
        {
            // Both popup flags are shared here, so closing either popup hides both.
            IsNeedToShowImportInformationPopup = false;
            IsNeedToAddCashier = false;
            StateHasChanged();
        }
        /// <summary>
        /// Обробка події завершення додавання працівника
        /// </summary>
        protected void ConfirmAddCashier(CashierModel cashier)
        {
            // Appends without checking for duplicates, so a cashier confirmed twice is listed
            // twice.
            CreateCashierForm.CashierModels.Add(cashier);
            Close();
        }

        protected override async Task OnInitializedAsync()
        {
            // The access token is read from protected local storage under the "TokenModel" key and
            // passed explicitly to CertHttpService.
            var tokenS = await ProtectedBrowserStorage.GetAsync<TokenModel>("TokenModel");

            Certificates = (await CertHttpService.GetAll(tokenS.Value.AccessToken, AppState.SelectedCompany.Id.ToString())).ToList();
            CreateCashierForm.CompanyId = AppState.SelectedCompany.Id;

            // With a single certificate there is nothing to choose, so the import question is
            // asked at once; with none or several, the user picks first.
            if (Certificates.Count == 1)
            {
                CreateCashierForm.SerialNumber = Certificates.First().SerialNumber;
                IsNeedToShowImportInformationPopup = true;
            }
            
            // Regions is null until this returns, and SelectedRegion would throw before then
            // because FirstOrDefault does not accept a null source.
            Regions = await DocumentsHttpService.GetTaxDepartments();
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Відображення попапу
        /// </summary>
        protected void ShowAddCashierPopup()
        {
            IsNeedToAddCashier = true;
            StateHasChanged();
        }

        /// <summary>
        /// Обробник події завершеного заповнення форми
        /// </summary>
        protected void OnHeaderFilled()
        {
            IsHeaderFilled = true;
            StateHasChanged();
        }

        /// <summary>
        /// Обробник події завершення заповнення форми надходження на реєстрацію
        /// </summary>
        protected async Task SubmitCashierForm()
        {
            // Sends the whole form, including the CashierModels list.
            await DocumentsHttpService.RegisterCashierForm(CreateCashierForm);
        }
    }
}
