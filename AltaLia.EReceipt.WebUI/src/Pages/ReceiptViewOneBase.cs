/*
 * Loads the receipt named by the route and keeps it only if its document is a ReceiptBase. It
 * renders the receipt's QR link as a PNG and lets the user fetch a file of it. The allowed file
 * formats come from configuration, and the store settings from their service, both at start.
 * Changing the paper width or the format drops the current file and requests a new one from
 * ReceiptService with the stored token. The download button saves the file through JS interop,
 * named after the receipt's fiscal number.
 */
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using QRCoder;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.ReceiptResponse;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.Receipt;

namespace AltaLia.EReceipt.WebUI.Pages
{
    /// <summary>
    /// Code-behind for the page of one receipt. The route segment is the GetReceiptModel as JSON
    /// (FetchDataBase.GoToPage); the page shows the receipt with its QR code and offers it as a
    /// file (TXT or JPG at the chosen paper width) or by e-mail.
    /// </summary>
    public class ReceiptViewOneBase : ComponentBase
    {
        /// <summary>
        /// JSON of a GetReceiptModel, deserialized once in OnInitializedAsync.
        /// </summary>
        [Parameter] public string GetReceipt { get; set; }

        [Inject] protected IStringLocalizer<App> Localizer { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IConfiguration Configuration { get; set; }
        [Inject] protected IJSRuntime JSRuntime { get; set; }
        [Inject] protected ProtectedLocalStorage LocalStorage { get; set; }
        [Inject] protected IReceiptService ReceiptService { get; set; }
        [Inject] protected IStoreSettingsService StoreSettingsService { get; set; }

        protected ReceiptExtendedResponse Receipt { get; set; }
        protected StoreSettingsModel StoreSettings { get; set; }
        protected byte[] QRCodeImage { get; set; }

        /// <summary>
        /// Width80 is used until the user picks another width.
        /// </summary>
        protected PaperWidth PaperWidth { get; set; } = PaperWidth.Width80;
        /// <summary>
        /// Stays empty when the ReceiptsFileFormats section is missing, and then no format can be
        /// chosen.
        /// </summary>
        protected List<string> FileFormatCollection { get; set; } = new List<string>();
        protected string SelectedFileFormat { get; set; } = string.Empty;
        protected bool IsFileLoading { get; set; }
        protected bool IsFileLoadEnable { get; set; }

        protected bool ZoomReceipt { get; set; }
        protected bool IsNeedToSendMessage { get; set; }

        private GetReceiptModel ReceiptModel { get; set; }
        /// <summary>
        /// Set only by LoadFile; it is null when no format is chosen or the API returns nothing.
        /// </summary>
        private byte[] ReceiptFile { get; set; }

        /// <summary>
        /// The kind of the document, as the heading of the printed receipt names it.
        /// </summary>
        protected string ReceiptType => Localizer[Receipt.Receipt.Head.DocumentType switch
        {
            DocumentType.CashWithdrawal => "cash_withdrawal_receipt",
            DocumentType.OpenShift => "open_shift_receipt",
            DocumentType.CloseShift => "close_shift_receipt",
            DocumentType.OfflineBegin => "offline_begin_receipt",
            DocumentType.OfflineEnd => "offline_end_receipt",
            _ => Receipt.Receipt.Head.DocumentSubType switch
            {
                CheckDocumentSubType.ReturnGoods => "return_receipt",
                CheckDocumentSubType.ServiceDeposit => "service_deposit",
                CheckDocumentSubType.ServiceIssue => "service_issue",
                CheckDocumentSubType.CheckStorno => "check_storno",
                _ => "fiscall_receipt",
            },
        }].Value;

        protected override async Task OnInitializedAsync()
        {
            // The same model is reused to fetch the receipt and for every file request.
            ReceiptModel = JsonConvert.DeserializeObject<GetReceiptModel>(GetReceipt);
            // Get<string[]> gives null for a missing section, hence the fallback to an empty list.
            FileFormatCollection = Configuration.GetSection("ReceiptsFileFormats").Get<string[]>()?.ToList() ?? new List<string>();
            StoreSettings = await StoreSettingsService.Get();

            var receipt = await ReceiptService.GetReceipt(ReceiptModel);
            // A receipt that cannot be had (the API's message is shown) leads back to the list.
            if (receipt?.Receipt is not ReceiptBase document)
            {
                NavigationManager.NavigateTo("/fetchdata");
                return;
            }

            // A new response is built so that the document is typed as ReceiptBase through the
            // hiding Receipt property.
            var response = new ReceiptExtendedResponse
            {
                Id = receipt.Id,
                Receipt = document,
                TinName = receipt.TinName,
                RecipientEmailAddress = receipt.RecipientEmailAddress,
            };
            using var generator = new QRCodeGenerator();
            // Error correction level Q lets the code stay readable with part of it damaged.
            using var qrCodeData = generator.CreateQrCode(response.QrLink, QRCodeGenerator.ECCLevel.Q);
            using var qrCode = new PngByteQRCode(qrCodeData);
            // GetGraphic(10) draws each module as a square 10 pixels wide.
            QRCodeImage = qrCode.GetGraphic(10);
            // Assigned last, after the QR image, so Receipt stays null until everything is ready;
            // ReceiptType reads Receipt.Receipt and cannot be used before then.
            Receipt = response;
        }

        protected async Task OnPaperWidthChange(ChangeEventArgs e)
        {
            // The select sends the enum member name, e.g. "Width80", and the file is then reloaded
            // at the new width.
            PaperWidth = Enum.Parse<PaperWidth>(e.Value!.ToString()!);
            await LoadFile();
        }

        /// <summary>
        /// The placeholder ("select_file_format") or an unknown value clears the choice.
        /// </summary>
        protected async Task OnFileFormatChange(ChangeEventArgs e)
        {
            var format = e.Value?.ToString();
            // Only listed formats are kept: with txt and jpg configured, a value of pdf leaves the
            // choice empty.
            SelectedFileFormat = FileFormatCollection.Contains(format) ? format! : string.Empty;
            await LoadFile();
        }

        /// <summary>
        /// Has the API build the receipt in the chosen format and width; the download button is
        /// enabled once the file is here.
        /// </summary>
        private async Task LoadFile()
        {
            // The old file is dropped first, so a download can never return a file of the previous
            // width or format.
            ReceiptFile = null;
            IsFileLoadEnable = false;
            if (string.IsNullOrEmpty(SelectedFileFormat))
                return;

            IsFileLoading = true;
            StateHasChanged();

            var token = (await LocalStorage.GetAsync<TokenModel>("TokenModel")).Value;
            // Any format containing txt, in any letter case, is fetched as text; all others are
            // fetched as JPG.
            if (SelectedFileFormat.Contains("txt", StringComparison.OrdinalIgnoreCase))
            {
                var txt = await ReceiptService.GetTxt(ReceiptModel, PaperWidth, token);
                // The text is stored as UTF-8 bytes, and a null reply stays null.
                ReceiptFile = txt == null ? null : Encoding.UTF8.GetBytes(txt);
            }
            else
                ReceiptFile = await ReceiptService.GetJpg(ReceiptModel, PaperWidth, token);

            IsFileLoading = false;
            // A null or empty file leaves the download disabled, because null?.Length > 0 is
            // false.
            IsFileLoadEnable = ReceiptFile?.Length > 0;
        }

        protected async Task DownloadFileAsync()
        {
            if (!IsFileLoadEnable)
                return;

            // The file is named after the fiscal number with the chosen format as its extension,
            // e.g. 12345.txt.
            await FileUtil.SaveAs(JSRuntime, $"{Receipt.Receipt.Head.FiscalNumber}.{SelectedFileFormat}", ReceiptFile);
        }

        protected void ClosePopup()
        {
            IsNeedToSendMessage = false;
        }
    }
}
