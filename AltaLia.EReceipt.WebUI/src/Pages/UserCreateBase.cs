using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.Prro.Core.Models;

namespace AltaLia.EReceipt.WebUI.Pages
{
    /// <summary>
    /// Code-behind for creating a user. A manager needs only the role; a cashier also needs a
    /// certificate (key) of the company, whose business units give the registers to choose the
    /// default one from, and whose owner's data can be imported into the form.
    /// </summary>
    public class UserCreateBase : ComponentBase
    {
        [Inject] protected IStringLocalizer<App> Localizer { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected ProtectedLocalStorage LocalStorage { get; set; }
        [Inject] protected IUserService UserService { get; set; }
        [Inject] protected ICertificateService CertificateService { get; set; }

        protected CashierCreateModel CreateUserModel { get; set; } = new CashierCreateModel { TaxSymbols = new List<TaxDefinition>() };
        protected List<CertificateViewModel> Certificates { get; set; }
        protected string ErrorMessage { get; set; } = string.Empty;

        protected bool IsLoading { get; set; }
        protected bool IsRoleSelected { get; set; }
        protected bool IsCertifiacteSelected { get; set; }
        protected bool IsNeedToAcceptCertificateData { get; set; }
        protected bool IsNoBusinessUnitInformation { get; set; }
        protected bool IsShowingPassword { get; set; }
        protected bool IsShowingConfirmPassword { get; set; }

        protected override async Task OnInitializedAsync()
        {
            Certificates = await CertificateService.GetAllCertificates();
        }

        protected void UserRoleSelectedChange(ChangeEventArgs e)
        {
            // The placeholder option sends its text, which is no role.
            IsRoleSelected = int.TryParse(e.Value?.ToString(), out var role);
            if (IsRoleSelected)
                CreateUserModel.Role = (RoleType)role;
        }

        /// <summary>
        /// Takes the chosen certificate, reads the business units it may work for and asks
        /// whether to import its owner's data.
        /// </summary>
        protected async Task CertificateSelectChange(ChangeEventArgs e)
        {
            var certificate = Certificates.FirstOrDefault(c => c.SerialNumber == e.Value?.ToString());
            if (certificate == null)
                return;

            IsLoading = true;
            StateHasChanged();

            CreateUserModel.PrivateKeySerialNumber = certificate.SerialNumber;
            CreateUserModel.BusinessUnitInformation = await UserService.GetBusinessUnits(certificate.SerialNumber) ?? new();
            IsNoBusinessUnitInformation = !CreateUserModel.BusinessUnitInformation.Any();
            IsCertifiacteSelected = true;
            IsNeedToAcceptCertificateData = true;
            IsLoading = false;
        }

        /// <summary>
        /// The answer to the import question: yes fills the form with the certificate owner's
        /// data and the company's default tax groups.
        /// </summary>
        protected async Task UserRequest(bool isAccepted)
        {
            IsNeedToAcceptCertificateData = false;
            if (!isAccepted)
                return;

            var userInfo = await UserService.GetUserCreateInfo(CreateUserModel.PrivateKeySerialNumber);
            if (userInfo == null)
                return;

            CreateUserModel.UserName = userInfo.UserName;
            CreateUserModel.FirstName = userInfo.FirstName;
            CreateUserModel.LastName = userInfo.LastName;
            CreateUserModel.TaxSymbols = userInfo.TaxSymbols ?? CreateUserModel.TaxSymbols;
        }

        /// <summary>
        /// The answer to the warning that the certificate has no business units: yes goes back,
        /// no goes on without them.
        /// </summary>
        protected void NoBusinesUnitUserCreateRequest(bool isGoingBack)
        {
            if (isGoingBack)
            {
                NavigateBack();
                return;
            }

            IsNoBusinessUnitInformation = false;
        }

        protected void DefaultFiscalNumberSelectChange(ChangeEventArgs e)
        {
            // The first option is the label and clears the choice.
            CreateUserModel.DefaultFiscalNumber = long.TryParse(e.Value?.ToString(), out var fiscalNumber) ? fiscalNumber : null;
        }

        protected void IncorrectTaxGroupError()
        {
            ErrorMessage = Localizer["input_valid_tax_group"].Value;
        }

        protected async Task HandleUserCreate()
        {
            // A cashier works with a certificate of his own.
            if (CreateUserModel.Role == RoleType.Cashier && string.IsNullOrEmpty(CreateUserModel.PrivateKeySerialNumber))
            {
                ErrorMessage = Localizer["certificate_id_first"].Value;
                return;
            }

            ErrorMessage = string.Empty;
            IsLoading = true;
            StateHasChanged();

            var token = (await LocalStorage.GetAsync<TokenModel>("TokenModel")).Value;
            // A failure keeps the form; its reason is shown by the footer.
            if (await UserService.Create(CreateUserModel, token))
            {
                NavigateBack();
                return;
            }

            IsLoading = false;
        }

        protected void ShowPassword()
        {
            IsShowingPassword = !IsShowingPassword;
        }

        protected void ShowConfirmPassword()
        {
            IsShowingConfirmPassword = !IsShowingConfirmPassword;
        }

        protected void ClosePopup()
        {
            IsNeedToAcceptCertificateData = false;
        }

        protected void NavigateBack()
        {
            NavigationManager.NavigateTo("/usersmanagement", false, false);
        }
    }
}
