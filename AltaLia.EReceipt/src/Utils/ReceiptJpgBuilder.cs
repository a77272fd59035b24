/*
 * Turns a stored receipt into the HTML page that is rendered as a receipt image. BuildReceipt
 * picks one of three templates by document type and fills the matching view model with that
 * template's own rows and flags. It then passes the model through FillCommonProperties for the
 * header, totals, payments, QR code and footer that all three templates share. Finally it
 * substitutes the model into the template text with TemplateBuilder.Build. The template and the
 * optional logo.jpg are read from the inherited _rootTemplateFolder on every call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using AltaLia.EReceipt.Models.ReceiptBuilder;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.Receipt;
using QRCoder;

namespace AltaLia.EReceipt.Utils
{
    /// <summary>
    /// Builds the HTML of a receipt for WkhtmltoxWrapper.CreateImage from the templates in
    /// ReceiptTemplate: a sale or refund, a cash deposit or issue (and the head-only shift
    /// documents), or a cash withdrawal.
    /// </summary>
    public class ReceiptJpgBuilder : ReportBuilder
    {
        public string BuildReceipt(ReceiptExtended receipt, StoreSettingsModel settings, PaperWidth paperWidth, string tinName)
        {
            var entry = (ReceiptBase)receipt.Receipt;
            var head = entry.Head;
            // Width80 paper gives a page width of 455, and any other paper width gives 302.
            // FillCommonProperties chooses its font sizes by testing for exactly 455.
            var width = paperWidth == PaperWidth.Width80 ? 455 : 302;
            CommonProperties viewModel;
            string templateName;

            // The branches are a cash withdrawal, a sale or refund check, and everything else. The
            // last case includes shift and offline-session documents, which are drawn as a
            // cash-in/out slip.
            if (head.DocumentType == DocumentType.CashWithdrawal)
            {
                // Commission is 0 when the receipt has no total, and the commission row is hidden
                // whenever it is 0.
                var commission = entry.Total?.Commission ?? decimal.Zero;
                viewModel = new CashWithdrawalReceiptProperties
                {
                    HasCommission = GetNeedDisplay(commission != decimal.Zero),
                    Commission = commission.ToStringInvariant("N2")
                };
                templateName = "templateCashWithdrawal.html";
            }
            else if (head.DocumentType == DocumentType.SaleGoods &&
                     head.DocumentSubType is CheckDocumentSubType.CheckGoods or CheckDocumentSubType.ReturnGoods)
            {
                var total = entry.Total ?? new ReceiptTotal();
                // A refund starts with a heading that names the refunded check. Each line becomes
                // a name row, an amount-times-price row with its cost and tax letters, and a
                // discount row only when the discount is above 0. For example, 2 at 15.50 costing
                // 31.00 with letter A gives "2.000 x 15.50" and "31.00 A". The no-VAT row shows
                // only when there are no taxes, and the part-pay row is always hidden. CurrentDate
                // is the render time, not the receipt's time.
                viewModel = new RegularReceiptProperties
                {
                    ReceiptItems = (head.DocumentSubType == CheckDocumentSubType.ReturnGoods
                        ? $"<div class=\"text-center bold\">ПОВЕРНЕННЯ ЗА ЧЕКОМ № {head.RefundNumber}</div>" : string.Empty) +
                        TemplateBuilder.Generate("{0}", entry.Body?.Select(s =>
                        $"<div class=\"row\"><p>{WebUtility.HtmlEncode(s.Name)}</p></div>" +
                        $"<div class=\"row\"><p>{s.Amount.ToStringInvariant("0.000")} x {s.Price.ToStringInvariant("N2")}</p><p>{s.Cost.ToStringInvariant("N2")} {s.Letters}</p></div>" +
                        (s.DiscountSum > 0 ? $"<div class=\"row\"><p>Знижка</p><p>-{s.DiscountSum.ToStringInvariant("N2")}</p></div>" : string.Empty))
                        ?? Array.Empty<string>()),
                    HasRound = GetNeedDisplay(total.RoundSum != decimal.Zero),
                    ReceiptTotalNoRound = total.NoRoundSum.ToStringInvariant("N2"),
                    RoundSum = total.RoundSum.ToStringInvariant("N2"),
                    Taxes = TemplateBuilder.Generate("{0}", entry.Tax?.Select(s =>
                        $"<div class=\"row\"><p>{WebUtility.HtmlEncode(s.Name)} {s.Letter} {s.Percent.ToStringInvariant("N2")}%</p><p>{s.Sum.ToStringInvariant("N2")}</p></div>")
                        ?? Array.Empty<string>()),
                    HasShowWithoutVatRow = GetNeedDisplay(entry.Tax?.Any() != true),
                    HasPartPaySum = GetNeedDisplay(false),
                    CurrentDate = $"{DateTime.Now:dd.MM.yyyy HH:mm:ss}"
                };
                templateName = "templateReceipt.html";
            }
            else
            {
                // The slip's only field of its own is its heading: shift opening or closing, or
                // offline session start or end. Any other document gets service issue for the
                // ServiceIssue subtype and service deposit for every other subtype.
                viewModel = new CashInOut
                {
                    Operation = head.DocumentType switch
                    {
                        DocumentType.OpenShift => "ВІДКРИТТЯ ЗМІНИ",
                        DocumentType.CloseShift => "ЗАКРИТТЯ ЗМІНИ",
                        DocumentType.OfflineBegin => "ПОЧАТОК ОФЛАЙН СЕСІЇ",
                        DocumentType.OfflineEnd => "ЗАВЕРШЕННЯ ОФЛАЙН СЕСІЇ",
                        _ => head.DocumentSubType == CheckDocumentSubType.ServiceIssue ? "СЛУЖБОВА ВИДАЧА" : "СЛУЖБОВЕ ВНЕСЕННЯ"
                    }
                };
                templateName = "templateCashInOut.html";
            }

            // The shared fields go onto the same view model, so one Build call fills both the
            // template-specific and the shared placeholders.
            FillCommonProperties(viewModel, entry, receipt.QrLink, settings, width, tinName);
            var stringBuilder = new StringBuilder(File.ReadAllText(Path.Combine(_rootTemplateFolder, templateName)));
            TemplateBuilder.Build(stringBuilder, viewModel);
            return stringBuilder.ToString();
        }

        private void FillCommonProperties(CommonProperties viewModel, ReceiptBase entry, string qrLink, StoreSettingsModel settings, int width, string tinName)
        {
            var head = entry.Head;
            // Font sizes follow the page width. At 455 the base size is 20, price rows are 16 and
            // bank-pay rows are 14; at 302 they are 16, 12 and 10.
            var fontSize = width == 455 ? 20 : 16;
            var headerImagePath = Path.Combine(_rootTemplateFolder, "logo.jpg");
            var hasHeaderImage = File.Exists(headerImagePath);
            // Change owed is the sum of Remains over all payments, and the change row shows only
            // when that sum is nonzero.
            var remains = entry.Pay?.Sum(s => s.Remains) ?? decimal.Zero;
            // An offline fiscal number with a dot shows the part after its last dot as the control
            // number. In every other case the control number is empty and hidden.
            var isOfflineNumber = head.Offline && head.FiscalNumber?.Contains('.') == true;

            viewModel.BaseFontSize = fontSize;
            viewModel.HtmlWidth = width;
            viewModel.PriceRowFontSize = fontSize - 4;
            viewModel.BankPayRowFontSize = fontSize - 6;
            viewModel.HeaderPositionClass = GetTextAlign(settings.HeaderAlign);
            viewModel.FooterPositionClass = GetTextAlign(settings.FooterAlign);
            viewModel.HasHeaderImage = GetNeedDisplay(hasHeaderImage);
            // When logo.jpg exists, the logo is embedded inline as Base64 text; otherwise it is
            // left empty.
            viewModel.HeaderImage = hasHeaderImage ? Convert.ToBase64String(File.ReadAllBytes(headerImagePath)) : string.Empty;
            viewModel.Header = GetStoreHeader(settings);
            viewModel.Address = GetStoreAddress(entry);
            viewModel.Cashier = WebUtility.HtmlEncode(head.CashierName);
            viewModel.ReceiptNumber = head.FiscalNumber;
            viewModel.HasPostFiscalComments = GetNeedDisplay(false);
            viewModel.ReceiptTotal = (entry.Total?.TotalSum ?? decimal.Zero).ToStringInvariant("N2");
            viewModel.HasRemains = GetNeedDisplay(remains != decimal.Zero);
            viewModel.RemainsSum = remains.ToStringInvariant("N2");
            // PaidSum adds the Provided amounts of all payments, and is 0 when there are none.
            viewModel.PaidSum = (entry.Pay?.Sum(s => s.Provided) ?? decimal.Zero).ToStringInvariant("N2");
            viewModel.Date = $"{head.Date:dd.MM.yyyy} {head.Time:HH:mm:ss}";
            viewModel.TIN = head.Tin;
            viewModel.HasTin = GetNeedDisplay(!string.IsNullOrWhiteSpace(head.Tin));
            viewModel.Ipn = head.Ipn;
            viewModel.HasIpn = GetNeedDisplay(!string.IsNullOrWhiteSpace(head.Ipn));
            viewModel.PrroFiscalNumber = head.FiscalrroNumber;
            viewModel.Payment = TemplateBuilder.Generate("{0}", entry.Pay?.Select(s =>
                $"<div class=\"row\"><p>{WebUtility.HtmlEncode(s.Name)}</p><p>{s.Sum.ToStringInvariant("N2")}</p></div>") ?? Array.Empty<string>());
            viewModel.Footer = GetStoreFooter(settings);
            viewModel.TinName = tinName;
            viewModel.Mode = head.Offline ? "ОФЛАЙН" : "ОНЛАЙН";
            // Only a TestMode of true marks a test receipt; false or null print the fiscal
            // caption.
            viewModel.FiscalizationType = head.TestMode == true ? "ТЕСТОВИЙ ЧЕК" : "ФІСКАЛЬНИЙ ЧЕК";
            // The QR code is a PNG of the QR link at error-correction level M with 4 pixels per
            // module, embedded as Base64. With no link, the image is empty.
            viewModel.QrImage = string.IsNullOrEmpty(qrLink)
                ? string.Empty
                : Convert.ToBase64String(PngByteQRCodeHelper.GetQRCode(qrLink, QRCodeGenerator.ECCLevel.M, 4));
            viewModel.ControlNumber = isOfflineNumber ? head.FiscalNumber.Split('.').Last() : string.Empty;
            viewModel.IsControlNumberVisible = GetNeedDisplay(isOfflineNumber);
        }
    }
}
