/*
 * Builds the periodic report as fixed-width text and also as an image of that same text.
 * GetTxtPeriodicReport reads the company's store settings for header and footer lines. It writes
 * the title, period, registrar numbers and shift count, then a sales and a refunds block through
 * AppendPays, then service input and output. GetJpgPeriodicReport reuses that text unchanged,
 * wraps it in an HTML pre block and hands it to WkhtmltoxWrapper with the same paper width.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Utils;
using AltaLia.EReceipt.Utils;
using AltaLia.Prro.Core.Models.PeriodicReport;
using AltaLia.Prro.Documents.Models.ZReport;

namespace AltaLia.EReceipt.Services
{
    /// <summary>
    /// The periodic report as text, laid out as the Z report's text is, and as an image of that text.
    /// </summary>
    public class PeriodicReportService
    {
        private readonly StoreSettingsStorage _storeSettingsService;
        private readonly ILogger<PeriodicReportService> _logger;

        public PeriodicReportService(StoreSettingsStorage storeSettingsService, ILogger<PeriodicReportService> logger)
        {
            _storeSettingsService = storeSettingsService;
            _logger = logger;
        }

        public async Task<string> GetTxtPeriodicReport(PeriodicReport report, PaperWidth paperWidth, string companyId)
        {
            var storeSettings = await _storeSettingsService.Get(companyId);
            // Only Width80 gives 80 columns; any other PaperWidth value gives 53.
            var width = paperWidth != PaperWidth.Width80 ? 53 : 80;
            // "- " is repeated width / 2 times: 40 times (80 characters) for 80 columns, 26 times
            // (52 characters) for 53, which AlignCenter then fits to 53.
            var separator = string.Concat(Enumerable.Repeat("- ", width / 2)).AlignCenter(width);
            var res = new StringBuilder();

            res.AppendLine(separator);
            // With no settings the empty string splits into one empty line that the filter drops,
            // so storeSettings.HeaderAlign is only read when the settings exist. Each non-empty
            // line is cut into pieces no wider than the paper.
            foreach (var line in (storeSettings?.HeaderLines ?? string.Empty).Split('\n').Where(l => l.Length > 0))
            foreach (var item in line.SplitByLines(width))
                res.AppendLine(item.AlignLine(width, storeSettings.HeaderAlign));
            res.AppendLine("ПЕРІОДИЧНИЙ ЗВІТ".AlignCenter(width));
            res.AppendLine($"З {report.From:dd-MM-yyyy HH:mm} ПО {report.To:dd-MM-yyyy HH:mm}".AlignCenter(width));
            res.AppendLine(("ФН ПРРО " + string.Join(", ", report.RegistrarFiscalNumbers ?? new List<long>())).AlignCenter(width));
            // The doubled braces leave a literal {0, n} format item, so the count is right-aligned
            // in width - 14 columns. The label is 14 characters, so the line ends exactly at the
            // paper edge (66 columns for 80).
            res.AppendFormat($"КІЛЬКІСТЬ ЗМІН{{0, {width - 14}}}\n", report.ShiftsCount);
            AppendPays("РЕАЛІЗАЦІЯ", report.Sales, width, separator, res);
            AppendPays("ПОВЕРНЕННЯ", report.Refunds, width, separator, res);
            res.AppendLine(separator);
            // Same right-alignment rule: 17 and 18 are the label lengths. A missing Body prints
            // 0.00 for both lines.
            res.AppendFormat($"СЛУЖБОВЕ ВНЕСЕННЯ{{0, {width - 17}}}\n", (report.Body?.ServiceInput ?? decimal.Zero).ToStringInvariant("N2"));
            res.AppendFormat($"СЛУЖБОВЕ ВИЛУЧЕННЯ{{0, {width - 18}}}\n", (report.Body?.ServiceOutput ?? decimal.Zero).ToStringInvariant("N2"));
            res.AppendLine(separator);
            foreach (var line in (storeSettings?.FooterLines ?? string.Empty).Split('\n').Where(l => l.Length > 0))
            foreach (var item in line.SplitByLines(width))
                res.AppendLine(item.AlignLine(width, storeSettings.FooterAlign));
            res.AppendLine("НЕФІСКАЛЬНИЙ ЧЕК".AlignCenter(width));
            return res.ToString();
        }

        public async Task<byte[]> GetJpgPeriodicReport(PeriodicReport report, PaperWidth paperWidth, string companyId)
        {
            var txt = await GetTxtPeriodicReport(report, paperWidth, companyId);
            // Both widths give about 5.7 px a character, which a 9.5 px monospace font fills.
            var html = "<html><head><meta charset=\"utf-8\"></head><body style=\"margin:4px\">" +
                       $"<pre style=\"font-family:monospace;font-size:9.5px\">{WebUtility.HtmlEncode(txt)}</pre></body></html>";
            return WkhtmltoxWrapper.CreateImage(paperWidth, html, _logger);
        }

        private static void AppendPays(string title, ZReportPay pay, int width, string separator, StringBuilder res)
        {
            // A missing block still prints its title and lines, taken from an empty ZReportPay.
            pay ??= new ZReportPay();
            res.AppendLine(separator);
            res.AppendLine(title.AlignCenter(width));
            foreach (var tax in pay.Taxes ?? new List<ZReportTax>())
            {
                var name = $"{tax.Name} {tax.Letter} {tax.Percent.ToStringInvariant("N2")}%";
                // The tax label's own length sets the alignment, so the sum ends at the last
                // column whatever the label holds.
                res.AppendFormat($"{{0}}{{1, {width - name.Length}}}\n", name, tax.Sum.ToStringInvariant("N2"));
            }
            res.AppendFormat($"ЗАГАЛЬНИЙ ОБОРОТ{{0, {width - 16}}}\n", pay.Sum.ToStringInvariant("N2"));
            res.AppendFormat($"ГОТІВКА{{0, {width - 7}}}\n", pay.GetTotalCash().ToStringInvariant("N2"));
            // Forms whose Code is zero are left out of this list; the cash line above comes from
            // GetTotalCash instead.
            foreach (var form in pay.PayForms?.Where(p => p.Code != decimal.Zero) ?? new List<ZReportPayForm>())
            {
                var name = form.GetPaymentName();
                res.AppendFormat($"{{0}}{{1, {width - name.Length}}}\n", name, form.Sum.ToStringInvariant("N2"));
            }
            res.AppendFormat($"КІЛЬКІСТЬ ЧЕКІВ{{0, {width - 15}}}\n", pay.OrdersCount);
        }
    }
}
