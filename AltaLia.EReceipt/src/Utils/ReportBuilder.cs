/*
 * Renders an X or Z shift report as an HTML string from template files in a ReceiptTemplate folder
 * next to the application. BuildReport treats the registrar entry as Z report content and computes
 * the cash sale and refund totals. GenerateCommonProperties fills the header, shift and
 * cash-in-safe fields. BuildReport then builds the payment, refund, net-receipt and tax blocks as
 * HTML strings, assigns them to the view model, and applies TemplateBuilder.Build to the main
 * template last. Each call reads the templates and logo from disk again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AltaLia.EReceipt.Models.ReportBuilder;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Dto.Shift;
using AltaLia.EReceipt.SharedModels.Utils;

namespace AltaLia.EReceipt.Utils
{
    /// <summary>
    /// Apart from BuildReport and its private helpers, the members are protected, so a derived
    /// builder can reuse the template folder and the header, address, footer, display and alignment
    /// helpers.
    /// </summary>
    public class ReportBuilder
    {
        /// <summary>
        /// Shared with derived classes; GenerateCommonProperties also looks for logo.jpg in this
        /// folder.
        /// </summary>
        protected readonly string _rootTemplateFolder;
        private readonly string _zReportTemplateFilePath;
        private readonly string _taxesZReportFilePath;
        private readonly string _zReportPayFilePath;

        public ReportBuilder()
        {
            // The template folder sits under the application base directory, not the current
            // working directory.
            _rootTemplateFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReceiptTemplate");
            _zReportTemplateFilePath = Path.Combine(_rootTemplateFolder, "templateZReport.html");
            _taxesZReportFilePath = Path.Combine(_rootTemplateFolder, "taxesZReport.html");
            _zReportPayFilePath = Path.Combine(_rootTemplateFolder, "templateZReportPay.html");
        }

        /// <summary>
        /// Build report (z, x)
        /// </summary>
        public string BuildReport(IRegistrarEntry registrarEntry, ShiftEntity shift, List<ReceiptBase> shiftReceipts, StoreSettingsModel storeSettings, PaperWidth paperWidth, bool isZReport, string tinName)
        {
            // Width80 maps to 455 and every other value to 302. GenerateCommonProperties picks the
            // font size by comparing against 455, so changing this number needs the same change
            // there.
            var width = paperWidth switch
            {
                PaperWidth.Width80 => 455,
                PaperWidth.Width53 => 302,
                _ => 302 // default
            };
            var htmlTemplate = File.ReadAllText(_zReportTemplateFilePath);
            var stringBuilder = new StringBuilder(htmlTemplate);

            // The cast throws InvalidCastException for any entry that is not ZReportContent;
            // GenerateCommonProperties casts the same entry again.
            var zReport = (ZReportContent)registrarEntry;
            // A null Sales or Refunds section counts as zero cash instead of throwing.
            var cashSales = zReport.Sales?.GetTotalCash() ?? decimal.Zero;
            var cashRefund = zReport.Refunds?.GetTotalCash() ?? decimal.Zero;
            var shiftTotalCash = shift.GetShiftTotalCash(zReport);

            // A null or empty receipt list gives no last receipt, so its number and time show
            // "НЕМАЄ ІНФОРМАЦІЇ".
            var viewModel = GenerateCommonProperties<ZReportProperties>(registrarEntry, shift, shiftReceipts?.LastOrDefault(), storeSettings, width, tinName);
            // A Z report shows its own fiscal number, while an X report shows the shift id.
            // TestMode is compared with true, so a null value is treated as not a test.
            if (isZReport)
            {
                viewModel.ReportType = "Z";
                viewModel.ReportNumber = zReport.Head.FiscalNumber;
                viewModel.FiscalizationType = registrarEntry.Head.TestMode == true ? "ТЕСТОВИЙ ЧЕК" : "ФІСКАЛЬНИЙ ЧЕК";
            }
            else
            {
                viewModel.ReportType = "X";
                viewModel.XShift = "ЗА ЗМІНУ ";
                viewModel.ReportNumber = shift.ShiftId.ToString();
                viewModel.FiscalizationType = registrarEntry.Head.TestMode == true ? "ТЕСТОВИЙ ЧЕК" : "НЕФІСКАЛЬНИЙ ЧЕК";
            }

            // One pay-row template serves the sales, refund and net-receipt blocks.
            var payHtmlTemplate = File.ReadAllText(_zReportPayFilePath);
            var payStringBuilder = new StringBuilder();
            // The sales payment block is only filled when Sales has at least one pay form;
            // otherwise Payment stays an empty string.
            if (zReport.Sales?.PayForms?.Any() == true)
            {
                payStringBuilder.AppendLine(payHtmlTemplate);
                // The first row is the cash row, named by payment type 0 and summed from
                // cashSales, with each row appended to the builder before TemplateBuilder.Build is
                // applied to it.
                TemplateBuilder.Build(payStringBuilder, new
                {
                    PayName = PaymentUtils.GetPaymentNameByTypeForReport(0),
                    PaySum = $"{cashSales.ToStringInvariant("N2")} грн",
                });
                // Forms whose Code is zero are skipped here, so the cash amount appears only in
                // the row above.
                foreach (var pay in zReport.Sales?.PayForms?.Where(x => x.Code != decimal.Zero).ToList() ?? new List<ZReportPayForm>())
                {
                    payStringBuilder.AppendLine(payHtmlTemplate);
                    TemplateBuilder.Build(payStringBuilder, new
                    {
                        PayName = PaymentUtils.GetPaymentName(pay),
                        PaySum = $"{pay.Sum.ToStringInvariant("N2")} грн",
                    });
                }
            }

            viewModel.Payment = payStringBuilder.ToString();

            // Unlike the sales block, the refund block always has a cash row, for example "0.00
            // грн" when there are no refunds.
            var payStringBuilderRefund = new StringBuilder();
            payStringBuilderRefund.AppendLine(payHtmlTemplate);
            TemplateBuilder.Build(payStringBuilderRefund, new
            {
                PayName = PaymentUtils.GetPaymentNameByTypeForReport(0),
                PaySum = $"{cashRefund.ToStringInvariant("N2")} грн",
            });
            foreach (var pay in zReport.Refunds?.PayForms?.Where(x => x.Code != decimal.Zero).ToList() ?? new List<ZReportPayForm>())
            {
                payStringBuilderRefund.AppendLine(payHtmlTemplate);
                TemplateBuilder.Build(payStringBuilderRefund, new
                {
                    PayName = PaymentUtils.GetPaymentName(pay),
                    PaySum = $"{pay.Sum.ToStringInvariant("N2")} грн",
                });
            }

            viewModel.PaymentRefund = payStringBuilderRefund.ToString();

            // The receipt head is cast to ReceiptHead, so a receipt with another head type throws
            // here.
            var salesReceipts = shiftReceipts.Where(w => ((ReceiptHead)w.Head).DocumentSubType == CheckDocumentSubType.CheckGoods).ToList();
            viewModel.Taxes = GetTaxes(zReport.Sales?.Taxes, salesReceipts);
            var sumWithoutTax = zReport.Sales?.GetSumWithoutTaxVat() ?? decimal.Zero;
            // The without-VAT row is hidden whenever its sum is exactly zero.
            viewModel.HasShowWithoutVatRow = GetNeedDisplay(sumWithoutTax != decimal.Zero);
            viewModel.SumWithoutTaxVat = sumWithoutTax.ToStringInvariant("N2");
            viewModel.TotalCash = cashSales.ToStringInvariant("N2");
            // This overwrites the CashInSafeLasts value that GenerateCommonProperties took from
            // shift.FinishBalance.
            viewModel.CashInSafeLasts = shiftTotalCash.ToStringInvariant("N2");
            viewModel.TotalTurnoverTax = zReport.Sales?.Sum.ToStringInvariant("N2") ?? "0.00";
            // With null Sales or a null tax list, the text falls back to "0.00".
            viewModel.TotalTaxes = zReport.Sales?.Taxes?.Sum(s => s.Sum).ToStringInvariant("N2") ?? "0.00";
            viewModel.ReceiptsCountTax = zReport.Sales?.OrdersCount ?? 0;
            viewModel.RoundAmount = zReport.Sales?.RoundSum.ToStringInvariant("N2") ?? "0.00";
            viewModel.NoRoundAmount = zReport.Sales?.NoRoundSum.ToStringInvariant("N2") ?? "0.00";
            var refundReceipts = shiftReceipts.Where(w => ((ReceiptHead)w.Head).DocumentSubType == CheckDocumentSubType.ReturnGoods).ToList();
            viewModel.TaxesRefund = GetTaxes(zReport.Refunds?.Taxes, refundReceipts);
            var sumWithoutTaxRefund = zReport.Refunds?.GetSumWithoutTaxVat() ?? decimal.Zero;
            viewModel.HasShowWithoutVatRowRefund = GetNeedDisplay(sumWithoutTaxRefund != decimal.Zero);
            viewModel.SumRefundWithoutTaxVat = sumWithoutTaxRefund.ToStringInvariant("N2");
            viewModel.TotalCashRefund = cashRefund.ToStringInvariant("N2");
            viewModel.TotalTurnoverRefund = zReport.Refunds?.Sum.ToStringInvariant("N2") ?? "0.00";
            viewModel.TotalTaxesRefund = zReport.Refunds?.Taxes?.Sum(s => s.Sum).ToStringInvariant("N2") ?? "0.00";
            viewModel.ReceiptsCountRefund = zReport.Refunds?.OrdersCount ?? 0;
            viewModel.RoundAmountRefund = zReport.Refunds?.RoundSum.ToStringInvariant("N2") ?? "0.00";
            viewModel.NoRoundAmountRefund = zReport.Refunds?.NoRoundSum.ToStringInvariant("N2") ?? "0.00";

            // Тут типу ми вираховуємо розницю чеків повернення та продажу
            viewModel.CashSales = cashSales.ToStringInvariant("N2");
            viewModel.CashRefund = cashRefund.ToStringInvariant("N2");
            // Net cash is sales minus refunds, for example 1000.00 - 150.00 gives 850.00.
            viewModel.ReceiptsCash = (cashSales - cashRefund).ToStringInvariant("N2");
            // Sales and refund pay forms are merged and deduplicated with PayFormEqualityComparer,
            // so a form used in both sections gets one row in the net block.
            var sumCombineList = zReport.Sales?.PayForms?.ToList() ?? new List<ZReportPayForm>();
            sumCombineList.AddRange(zReport.Refunds?.PayForms?.ToList() ?? new List<ZReportPayForm>());
            var sumCombine = sumCombineList.Distinct(new PayFormEqualityComparer()).ToList();
            var payStringBuilderReciepts = new StringBuilder();
            payStringBuilderReciepts.AppendLine(payHtmlTemplate);
            TemplateBuilder.Build(payStringBuilderReciepts, new
            {
                PayName = PaymentUtils.GetPaymentNameByTypeForReport(0),
                PaySum = $"{(cashSales - cashRefund).ToStringInvariant("N2")} грн",
            });
            foreach (var pay in sumCombine.Where(x => x.Code != decimal.Zero).ToList())
            {
                payStringBuilderReciepts.AppendLine(payHtmlTemplate);
                // The sums match forms by Code and Name. For example, card sales of 500.00 and
                // card refunds of 200.00 give "300.00 грн". A form that appears only in refunds
                // gives a negative value such as "-200.00 грн".
                var paySum = zReport.Sales?.PayForms?.Where(x => x.Code == pay.Code && x.Name.Equals(pay.Name))?.Sum(x => x.Sum) ?? 0;
                var payRefundSum = zReport.Refunds?.PayForms?.Where(x => x.Code == pay.Code && x.Name.Equals(pay.Name))?.Sum(x => x.Sum) ?? 0;
                TemplateBuilder.Build(payStringBuilderReciepts, new
                {
                    PayName = PaymentUtils.GetPaymentName(pay),
                    PaySum = $"{(paySum - payRefundSum).ToStringInvariant("N2")} грн",
                });
            }
            viewModel.PaymentReceipts = payStringBuilderReciepts.ToString();

            // The main template is filled last, after every nested block has been turned into a
            // string on the view model.
            TemplateBuilder.Build(stringBuilder, viewModel);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Формування блоку  в звіті з даними про проведені операції з використанням різних ставок ПДВ
        /// (ставки ПДВ та їх літерні позначення, які використовувались у касовій зміні, розмір ставки ПДВ, оборот за операціями з ПДВ (сума) з поділом по ставках ПДВ,
        /// сума ПДВ за операціями патентів по ставках ПДВ (у випадку вказування кількості патентів)
        /// </summary>
        private string GetTaxes(List<ZReportTax> taxes, List<ReceiptBase> shiftReceipts)
        {
            // A null tax list leaves the block empty; an empty list also gives an empty string,
            // because the loop does not run.
            if (taxes == null) return string.Empty;
            var htmlTemplate = File.ReadAllText(_taxesZReportFilePath);
            var stringBuilder = new StringBuilder();
            // Tax items from all the given receipts are flattened here. SumByTax is then summed
            // per letter from these receipts, not read from the report, so it can differ from Sum.
            var zReceiptTaxItems = shiftReceipts.SelectMany(s => s.Tax).ToList();
            foreach (var tax in taxes)
            {
                stringBuilder.AppendLine(htmlTemplate);
                TemplateBuilder.Build(stringBuilder, new
                {
                    Tax = $"{GetTaxName(tax.Type)} {tax.Letter}",
                    Percent = tax.Percent,
                    SourceSum = tax.SourceSum.ToStringInvariant("N2"),
                    Sum = tax.Sum.ToStringInvariant("N2"),
                    SumByTax = zReceiptTaxItems.Where(w => w.Letter == tax.Letter).Sum(s => s.Sum).ToStringInvariant("N2"),
                });
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// The decimal is truncated to int before the enum cast. An unlisted type gives an empty
        /// name, so the Tax cell starts with a space before the letter.
        /// </summary>
        private string GetTaxName(decimal type)
        {
            return (TaxType)(int)type switch
            {
                TaxType.Tax => "ПДВ",
                TaxType.Excise => "Акциз",
                TaxType.PfTax => "Пенсійний фонд",
                _ => string.Empty
            };
        }

        private T GenerateCommonProperties<T>(IRegistrarEntry registrarEntry, ShiftEntity shift, IRegistrarEntry lastReceipt, StoreSettingsModel storeSettings, int width, string tinName) where T : CommonProperties, new()
        {
            // The base font is 20 on the 455 width and 16 otherwise, so price rows get 16 or 12
            // and bank pay rows get 14 or 10.
            var fontSize = width == 455 ? 20 : 16;
            var headerImagePath = Path.Combine(_rootTemplateFolder, "logo.jpg");
            // When logo.jpg exists, it is embedded as Base64 text. When it does not exist, the
            // image field is empty and GetNeedDisplay hides it.
            var hasHeaderImage = File.Exists(headerImagePath);
            var headerImage = hasHeaderImage
                ? Convert.ToBase64String(File.ReadAllBytes(headerImagePath))
                : string.Empty;

            // CashInSafeLasts set here from FinishBalance is overwritten in BuildReport. The
            // service input and output need the entry to be ZReportContent, and a null Body gives
            // "0.00".
            return new T
            {
                BaseFontSize = fontSize,
                HtmlWidth = width,
                PriceRowFontSize = fontSize - 4,
                BankPayRowFontSize = fontSize - 6,
                HeaderPositionClass = GetTextAlign(storeSettings.HeaderAlign),
                FooterPositionClass = GetTextAlign(storeSettings.FooterAlign),
                HasHeaderImage = GetNeedDisplay(hasHeaderImage),
                HeaderImage = headerImage,
                Header = GetStoreHeader(storeSettings),
                Address = GetStoreAddress(registrarEntry),
                Cashier = registrarEntry.Head.CashierName,
                DateTime = $"{registrarEntry.Head.Date:dd.MM.yyyy} {registrarEntry.Head.Time:HH:mm:ss}",
                Date = $"{registrarEntry.Head.Date:dd.MM.yyyy}",
                TIN = registrarEntry.Head.Tin,
                PrroFiscalNumber = registrarEntry.Head.FiscalrroNumber.ToString(),
                LastReceiptNumber = lastReceipt?.Head.FiscalNumber ?? "НЕМАЄ ІНФОРМАЦІЇ",
                LastReceiptDateTime = lastReceipt != null
                    ? $"{lastReceipt.Head.Date:dd.MM.yyyy} {lastReceipt.Head.Time:HH:mm:ss}"
                    : "НЕМАЄ ІНФОРМАЦІЇ",
                ShiftOpenedAt = $"{shift.OpenedAt:dd.MM.yyyy HH:mm:ss}",
                CashInSafeStart = shift.InitialBalance.ToStringInvariant("N2"),
                CashInSafeAdd = ((ZReportContent)registrarEntry).Body?.ServiceInput.ToStringInvariant("N2") ?? "0.00",
                CashInSafeRemove = ((ZReportContent)registrarEntry).Body?.ServiceOutput.ToStringInvariant("N2") ?? "0.00",
                CashInSafeLasts = shift.FinishBalance.ToStringInvariant("N2"),
                TinName = tinName,
                Footer = GetStoreFooter(storeSettings),
                Mode = registrarEntry.Head.Offline ? "ОФЛАЙН" : "ОНЛАЙН",
                Ipn = registrarEntry.Head.Ipn
            };
        }

        protected string GetStoreHeader(StoreSettingsModel storeSettings)
        {
            // A null HeaderLines gives no lines. An empty string still splits into one empty line,
            // so the count check does not catch it. Lines ending in "\r\n" keep their "\r".
            var lines = new List<string>(storeSettings.HeaderLines?.Split('\n') ?? Array.Empty<string>());

            if (lines.Count == 0) return string.Empty;

            // Each header line is passed to TemplateBuilder.Generate with the paragraph pattern.
            var stringBuilder = TemplateBuilder.Generate("<p>{0}</p>\n", lines);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Organization name, point name and point address are rendered in that order from any
        /// registrar entry's head, not only a Z report.
        /// </summary>
        protected string GetStoreAddress(IRegistrarEntry zReport)
        {
            var stringBuilder = TemplateBuilder.Generate("<p>{0}</p>\n", new List<string>
            {
                zReport.Head.OrganizationName,
                zReport.Head.PointName,
                zReport.Head.PointAddress,
            });
            return stringBuilder.ToString();
        }

        /// <summary>
        /// There is no count check here, so an empty FooterLines string still yields one empty
        /// paragraph, as in the header.
        /// </summary>
        protected string GetStoreFooter(StoreSettingsModel storeSettings)
        {
            // Like the header, a null FooterLines gives no lines.
            var stringBuilder = TemplateBuilder.Generate("<p>{0}</p>\n", storeSettings.FooterLines?.Split('\n') ?? Array.Empty<string>());
            return stringBuilder.ToString();
        }

        protected string GetNeedDisplay(bool needDisplay)
        {
            // The empty string leaves the element visible. The other value is an inline style
            // attribute that the template places on the element to hide it.
            return needDisplay ? string.Empty : "style=\"display: none\"";
        }

        protected string GetTextAlign(Align align)
        {
            // Unlisted alignment values fall back to centered text, the same class as
            // Align.Center.
            return align switch
            {
                Align.Left => "text-left",
                Align.Center => "text-center",
                Align.Right => "text-right",
                _ => "text-center"
            };
        }
    }
}
