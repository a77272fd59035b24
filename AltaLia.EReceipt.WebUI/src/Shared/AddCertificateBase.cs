/*
 * Drives the form for registering a signing key with a certificate authority (CA), either for an
 * individual user or, when IsCompany is true, for a company. On initialization it fetches the CA
 * settings and the hardware key providers. The select-change handlers, the key-type tab and the
 * file-upload handlers all write into one shared CertificateCreateSendModel. CertificateAction
 * then either validates the key by fetching its business units and reports the step change to the
 * parent through ChangeLocation, or sends the model to the companies service and refreshes and
 * closes the popup. The boolean properties carry the progress state the markup renders, and
 * ClearData resets the selections together with the model.
 */
using Blazored.LocalStorage;
using BlazorInputFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Localization;
using AltaLia.EReceipt.SharedModels.Certificates.Create;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EReceipt.WebUI.Services;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace AltaLia.EReceipt.WebUI.Shared
{
    public class AddCertificateBase : ComponentBase, IDisposable
    {
        [Parameter]
        public bool IsCompany { get; set; } = false;
        [Parameter]
        public EventCallback ClosePopup { get; set; }
        [Parameter]
        public EventCallback Refresh { get; set; }
        [Parameter]
        public EventCallback<bool> ChangeLocation { get; set; }

        /// <summary>
        /// Read only when building the company request, where it becomes IsNeedToSaveCertificate;
        /// it starts as true and nothing in this class changes it.
        /// </summary>
        protected bool IsBusinessUnitsAvailable { get; set; } = true;
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }
        [Inject]
        protected ICertificateService CertificateService { get; set; }
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected ClipboardService ClipboardService { get; set; }
        [Inject]
        protected ILogger<AddCertificateBase> Logger { get; set; }
        [Inject]
        protected IErrorMessageHandlingService ErrorMessageHandlingService { get; set; }
        [Inject]
        public InterceptorHttpService Interceptor { get; set; }
        [Inject]
        public CompaniesService Service { get; set; }
        [Inject]
        private ProtectedLocalStorage LocalStorageService { get; set; }

        /// <summary>
        /// Becomes true only when a real CA entry is chosen; GenerateUserCertificate and
        /// ValidateCertificate refuse to go on while it is false.
        /// </summary>
        protected bool IsCmpSelected { get; set; }
        protected bool IsCmpImporting { get; set; }
        /// <summary>
        /// Can become null when RequestCmpChange finds no CA whose issuer names contain the chosen
        /// value, which is why IsExistCmpAddress reads CmpAddress through a null-conditional.
        /// </summary>
        protected CASettings CurrentCmpInfo { get; set; } = new CASettings();
	    protected string CurrentCmpInfoName { get; set; }
        protected List<CASettings> CmpInfos { get; set; } = new List<CASettings>();
        protected bool IsKeyProviderSelected => SelectedKeyProvider != null;
        protected bool IsDeviceSelected => SelectedDevice != null;
        /// <summary>
        /// The device choice is offered only once a provider is chosen and that provider lists at
        /// least one device.
        /// </summary>
        protected bool IsDeviceSelectAvailable => IsKeyProviderSelected && SelectedKeyProvider.Providers.Any();
        /// <summary>
        /// A password is needed whenever key material exists, either as an uploaded key file or as
        /// a chosen hardware device; both submit paths reject an empty password in that case.
        /// </summary>
        protected bool IsNeedShowPasswordField => IsKeyFileImported || IsDeviceSelected;

        protected bool IsKeyFileImported { get; set; }
        protected bool IsKeyImporting { get; set; }
        protected bool IsCertificateImported { get; set; }
        protected bool IsCertificateImporting { get; set; }
        protected bool IsCertificateGenerating { get; set; }
        protected bool IsCertificateCreated { get; set; }
        protected bool IsCertificateValidating { get; set; }
        protected bool IsCertificateValidated { get; set; }
        protected bool IsShowingPassword { get; set; }

        protected CertificateBaseViewModel Certificate { get; set; } = new CertificateBaseViewModel();
        protected bool IsExistCmpAddress
        {
            get
            {
                return !String.IsNullOrWhiteSpace(CurrentCmpInfo?.CmpAddress);
            }
        }

        /// <summary>
        /// Starts at the enum default and goes back to it in ClearData; SetTabActive keeps it equal
        /// to CreateCertificateModel.KeyType.
        /// </summary>
        protected PrivateKeyType SelectedPrivateKeyType { get; set; }
        protected CertificateCreateSendModel CreateCertificateModel { get; set; } = new CertificateCreateSendModel();
        protected List<BusinessUnitEntity> BusinessUnits { get; set; }
        protected List<KeyProvider> HardwareKeyProviders { get; set; }
        protected KeyProvider SelectedKeyProvider { get; set; }
        protected Device SelectedDevice { get; set; }
        

        /// <summary>
        /// The interceptor event is registered before any service call and is released in Dispose;
        /// the CA list and the provider list are fetched one after the other.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Interceptor.RegisterEvent();

            CmpInfos = await CertificateService.GetCmpInfo();
            HardwareKeyProviders = await CertificateService.GetHardwareKeyProviders();

            await base.OnInitializedAsync();
        }

        /// <summary>
        /// The value "choose_cmp" is the placeholder option. Choosing it installs a stub CA with
        /// Index 0 and IssuerCNs ["choose_cmp"], so CmpIndex becomes 0 and IsCmpSelected becomes
        /// false; the submit methods also check for that stub name.
        /// </summary>
        protected async Task RequestCmpChange(ChangeEventArgs e)
        {
            string selectedCmp = e.Value?.ToString();
            if (string.IsNullOrWhiteSpace(selectedCmp))
                return;

            CurrentCmpInfoName = selectedCmp;
            if (selectedCmp.Equals("choose_cmp"))
            {
                CurrentCmpInfo = new CASettings()
                {
                    Index = 0,
                    IssuerCNs = new[] { selectedCmp }
                };

                CurrentCmpInfoName = null;

                IsCmpSelected = false;
            }
            else
            {
                // Matches the selection against every issuer name of each CA and takes the first
                // hit, or null if none matches.
                CurrentCmpInfo = CmpInfos.FirstOrDefault(c => c.IssuerCNs.Contains(selectedCmp));
                IsCmpSelected = true;
            }

            // When no CA matched, CmpIndex keeps whatever value was set by the previous choice.
            if (CurrentCmpInfo != null)
                CreateCertificateModel.CmpIndex = CurrentCmpInfo.Index;
            
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The option value is the provider's TypeIndex. For example, "2" selects the provider with
        /// TypeIndex 2, while a non-numeric value maps to -1 and clears both the provider and
        /// ProviderName.
        /// </summary>
        protected async Task RequestHardwareKeyProvidersChange(ChangeEventArgs e)
        {
            string selectedProvider = e.Value.ToString();
            if (string.IsNullOrWhiteSpace(selectedProvider))
                return;

            var isParsed = Int32.TryParse(selectedProvider, out var typeIndex);
            if (!isParsed)
                typeIndex = -1;

            // select provider by index from view
            SelectedKeyProvider = typeIndex == -1 ? null :
                HardwareKeyProviders.FirstOrDefault(c => c.TypeIndex == typeIndex);

            CreateCertificateModel.ProviderName = SelectedKeyProvider?.Type;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Devices are looked up in SelectedKeyProvider.Providers, so this relies on a provider
        /// already being chosen. A non-numeric value clears the device and DeviceName.
        /// </summary>
        protected async Task RequestDeviceChange(ChangeEventArgs e)
        {
            string selectedDevice = e.Value.ToString();
            if (string.IsNullOrWhiteSpace(selectedDevice))
                return;

            var isParsed = Int32.TryParse(selectedDevice, out var deviceIndex);
            if (!isParsed)
                deviceIndex = -1;

            // select device by index from view
            SelectedDevice = deviceIndex == -1 ? null :
                SelectedKeyProvider.Providers.FirstOrDefault(x => x.Index == deviceIndex);

            CreateCertificateModel.DeviceName = SelectedDevice?.Name;
            await InvokeAsync(StateHasChanged);
        }

        public bool IsTabActive(PrivateKeyType type)
        {
            return SelectedPrivateKeyType == type;
        }

        /// <summary>
        /// Writes the model and the tab state in one assignment so the key type sent to the server
        /// always matches the visible tab.
        /// </summary>
        public void SetTabActive(PrivateKeyType type)
        {
            CreateCertificateModel.KeyType = SelectedPrivateKeyType = type;
        }

        /// <summary>
        /// Uses only the first file and passes a 1,048,576-byte (1024*1024) limit to ReadAllAsync.
        /// A failed read is logged and reported, the spinner is cleared, and IsKeyFileImported
        /// keeps its earlier value.
        /// </summary>
        protected async void ImportKeyFile(IFileListEntry[] files)
        {
            var file = files.FirstOrDefault();
            if (file == null)
                return;

            IsKeyImporting = true;
            StateHasChanged();
            try
            {
                using var ms = await file.ReadAllAsync(1024*1024);
                CreateCertificateModel.PrivatePart = ms.ToArray();
            }
            catch (Exception exc)
            {
                // Debug log entry built from the exception source, the target method if known, and
                // the whole exception serialized as indented JSON.
                Logger.LogDebug("[AddingCertificate - " + exc.Source.ToUpper() + "] " + (exc.TargetSite != null ? exc.TargetSite.ToString() : " ") + "  " + JsonConvert.SerializeObject(exc, Formatting.Indented));
                ErrorMessageHandlingService.Invoke(exc.Message);
                IsKeyImporting = false;
                StateHasChanged();
                return;
            }
            IsKeyImporting = false;
            // The flag follows whether key bytes are actually present in the model, not merely
            // whether the read finished.
            IsKeyFileImported = CreateCertificateModel.PrivatePart != null;
            StateHasChanged();
        }

        protected async void ImportCertificateFile(IFileListEntry[] files)
        {
            var file = files.FirstOrDefault();
            if (file == null)
                return;

            // Files whose MIME type does not contain the X.509 CA certificate type are refused
            // with the "need_import_cert_file" message before anything is read.
            if (!file.Type.Contains("application/x-x509-ca-cert"))
            {
                ErrorMessageHandlingService?.Invoke("need_import_cert_file");
                return;
            }

            IsCertificateImporting = true;
            StateHasChanged();
            try
            {
                using var ms = await file.ReadAllAsync(1024*1024);
                CreateCertificateModel.CertificatePart = ms.ToArray();
            }
            catch (Exception exc)
            {
                Logger.LogDebug("[AddingCertificate - " + exc.Source.ToUpper() + "] " + (exc.TargetSite != null ? exc.TargetSite.ToString() : " ") + "  " + JsonConvert.SerializeObject(exc, Formatting.Indented));
                ErrorMessageHandlingService.Invoke(exc.Message);
                IsCertificateImporting = false;
                StateHasChanged();
                return;
            }
            IsCertificateImporting = false;
            IsCertificateImported = CreateCertificateModel.CertificatePart != null;
            StateHasChanged();
        }

        /// <summary>
        /// Checks in order: a real CA must be chosen, a password must be given when key material
        /// exists, and either a certificate file must be uploaded or the CA must have an address.
        /// For example, a CA with an empty CmpAddress and no uploaded certificate stops at the
        /// third check. The first failing check reports its message key and ends the call.
        /// </summary>
        protected async Task GenerateUserCertificate(string contactInfo)
        {
            if (!IsCmpSelected || CurrentCmpInfo.IssuerCNs.Contains("choose_cmp"))
            {
                ErrorMessageHandlingService.Invoke("choose_cmp");
                return;
            }

            if (IsNeedShowPasswordField && String.IsNullOrEmpty(CreateCertificateModel.Password))
            {
                ErrorMessageHandlingService.Invoke("certificate_file_error");
                return;
            }

            if (!IsCertificateImported && string.IsNullOrWhiteSpace(CurrentCmpInfo.CmpAddress))
            {
                ErrorMessageHandlingService?.Invoke("need_import_cert_file");
                return;
            }

            IsCertificateGenerating = true;
            StateHasChanged();

            // The token stored under "TokenModel" in protected browser storage is read here and is
            // used only by the company branch.
            var result = await LocalStorageService.GetAsync<AltaLia.EReceipt.SharedModels.Identity.TokenModel>("TokenModel");
            
            AltaLia.EReceipt.SharedModels.Identity.TokenModel token = result.Value;
            bool success;
            // For a company, the model fields are copied into a CompanyCreateSendModel; otherwise
            // the model is sent unchanged to CreateCertificate.
            if (IsCompany)
            {
                success = await Service.AddCompany(new AltaLia.EReceipt.SharedModels.Company.CompanyCreateSendModel()
                {
                    CmpIndex = CreateCertificateModel.CmpIndex,
                    PrivatePart = CreateCertificateModel.PrivatePart,
                    CertificatePart = CreateCertificateModel.CertificatePart,
                    Password = CreateCertificateModel.Password,
                    IsNeedToSaveCertificate = IsBusinessUnitsAvailable,
                    KeyType = CreateCertificateModel.KeyType,
                    DeviceName = CreateCertificateModel.DeviceName,
                    ProviderName = CreateCertificateModel.ProviderName
                }, token);
            }
            else
            {
                success = await CertificateService.CreateCertificate(CreateCertificateModel);
            }
            // The result is rendered before any callback or navigation, so a failure simply leaves
            // the form in place.
            IsCertificateCreated = success;
            IsCertificateGenerating = false;
            StateHasChanged();

            if (IsCertificateCreated)
            {
                if (IsCompany)
                {
                    await Refresh.InvokeAsync();
                    await ClosePopup.InvokeAsync();
                }
                else
                {
                    NavigationManager.NavigateTo("/settings", false, false);
                }
            }
        }

        /// <summary>
        /// Individual users go through key validation, whose success only moves the parent to the
        /// next step; companies skip validation and go straight to creation with an empty contact
        /// string.
        /// </summary>
        protected async Task CertificateAction()
        {
            if (!IsCompany)
                await ValidateCertificate();
            else
                await GenerateUserCertificate(string.Empty);
        }

        /// <summary>
        /// Runs the same three checks as GenerateUserCertificate, clearing IsCertificateValidating
        /// on each early exit, and then asks the server which business units the key belongs to.
        /// </summary>
        protected async Task ValidateCertificate()
        {
            IsCertificateValidating = true;
            StateHasChanged();
            if (!IsCmpSelected || CurrentCmpInfo.IssuerCNs.Contains("choose_cmp"))
            {
                ErrorMessageHandlingService.Invoke("choose_cmp");
                IsCertificateValidating = false;
                return;
            }

            if (IsNeedShowPasswordField && String.IsNullOrEmpty(CreateCertificateModel.Password))
            {
                ErrorMessageHandlingService.Invoke("certificate_file_error");
                IsCertificateValidating = false;
                return;
            }

            if (!IsCertificateImported && string.IsNullOrWhiteSpace(CurrentCmpInfo.CmpAddress))
            {
                ErrorMessageHandlingService?.Invoke("need_import_cert_file");
                IsCertificateValidating = false;
                return;
            }

            BusinessUnits = await CertificateService.GetBusinessUnitsFromPrivateKey(CreateCertificateModel);

            // An empty list ends validation with IsCertificateValidated still false.
            if (!BusinessUnits.Any())
            {
                IsCertificateValidating = false;
                StateHasChanged();
                return;
            }
            
            IsCertificateValidated = true;

            // The parent learns of the successful validation before the spinner flag is cleared
            // and the component re-renders.
            await ChangeLocation.InvokeAsync(IsCertificateValidated);
            IsCertificateValidating = false;
            StateHasChanged();
        }

        /// <summary>
        /// Does nothing when the displayed certificate has no serial number.
        /// </summary>
        protected async Task CopyToClipboard()
        {
            if (String.IsNullOrEmpty(Certificate.SerialNumber))
                return;
            
            await ClipboardService.WriteTextAsync(Certificate.SerialNumber);
        }

        /// <summary>
        /// Steps back one level. From the validated step it returns to the form and tells the
        /// parent false; otherwise it closes the popup for a company or goes to the settings page
        /// for a user.
        /// </summary>
        protected async Task GoBack()
        {
            if (IsCertificateValidated)
            {
                IsCertificateValidated = false;
                await ChangeLocation.InvokeAsync(IsCertificateValidated);
                StateHasChanged();
            }
            else if (IsCompany)
                await ClosePopup.InvokeAsync();
            else
                NavigationManager.NavigateTo("/settings", false, false);
        }

        protected void ShowPassword()
        {
            IsShowingPassword = !IsShowingPassword;
            StateHasChanged();
        }

        /// <summary>
        /// Resets the selections, the import flags, the creation flag and the request model. The
        /// validation flags, BusinessUnits and IsBusinessUnitsAvailable keep their values.
        /// </summary>
        protected void ClearData()
        {
            IsKeyFileImported = IsCertificateImported = IsCertificateCreated = IsCmpSelected = false;
            CurrentCmpInfo = new CASettings();
            CurrentCmpInfoName = null;
            SelectedKeyProvider = null;
            SelectedDevice = null;
            SelectedPrivateKeyType = default;
            CreateCertificateModel = new CertificateCreateSendModel();
            StateHasChanged();
        }

        /// <summary>
        /// Clears the form before asking the parent to close the popup, so reopening it starts
        /// empty.
        /// </summary>
        protected void Close()
        {
            ClearData();
            ClosePopup.InvokeAsync();
        }
        /// <summary>
        /// Releases the interceptor event registered in OnInitializedAsync.
        /// </summary>
        public void Dispose() => Interceptor.DisposeEvent();

    }
}
