/*
 * Writes a receipt as fixed-width text, top to bottom. It starts with the organisation and point
 * header and the store header lines, then either goods and tax rows or a single operation heading,
 * then totals and payments. It ends with the fiscal details, the store footer lines and a test or
 * fiscal caption. Each row is centred, aligned by a store setting, or a label whose value is
 * right-aligned to the line end through a composite-format field width.
 */
using System.Linq;
using System.Text;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.Receipt;

namespace AltaLia.EReceipt.Utils
{
    /// <summary>
    /// Lays a receipt out as plain text for a receipt printer, a fixed number of characters a line
    /// as the text reports are: 80 for PaperWidth.Width80 and 53 for every other width.
    /// </summary>
    public class ReceiptTxtBuilder
    {
        public string GetTxtReceipt(ReceiptExtended receipt, StoreSettingsModel settings, PaperWidth paperWidth)
        {
            var entry = (ReceiptBase)receipt.Receipt;
            var head = entry.Head;
            var width = paperWidth != PaperWidth.Width80 ? 53 : 80;
            // The dash pattern has width/2 pairs. Forty pairs fill an 80-character line exactly,
            // while 26 pairs make 52 characters, which AlignCenter is given the full 53-character
            // width to fit.
            var separator = string.Concat(Enumerable.Repeat("- ", width / 2)).AlignCenter(width);
            var res = new StringBuilder();

            res.AppendLine(separator);
            foreach (var line in new[] { head.OrganizationName, head.PointName, head.PointAddress }.Where(l => !string.IsNullOrWhiteSpace(l)))
            foreach (var item in line.SplitByLines(width))
                res.AppendLine(item.AlignCenter(width));
            // With no settings, HeaderLines falls back to empty text, which splits into one empty
            // line that the length filter drops, so settings.HeaderAlign is never read on a null
            // settings object. Blank header lines are dropped the same way.
            foreach (var line in (settings?.HeaderLines ?? string.Empty).Split('\n').Where(l => l.Length > 0))
            foreach (var item in line.SplitByLines(width))
                res.AppendLine(item.AlignLine(width, settings.HeaderAlign));
            res.AppendLine(separator);

            // The test groups as (a sale whose subtype is CheckGoods or ReturnGoods) or a cash
            // withdrawal. The "or" pattern applies only to the subtype test, and && binds tighter
            // than ||.
            if (head.DocumentType == DocumentType.SaleGoods && head.DocumentSubType is CheckDocumentSubType.CheckGoods or CheckDocumentSubType.ReturnGoods
                || head.DocumentType == DocumentType.CashWithdrawal)
            {
                if (head.DocumentSubType == CheckDocumentSubType.ReturnGoods)
                    res.AppendLine(("ПОВЕРНЕННЯ ЗА ЧЕКОМ № " + head.RefundNumber).AlignCenter(width));
                if (head.DocumentType == DocumentType.CashWithdrawal)
                    res.AppendLine("ВИДАЧА ГОТІВКИ".AlignCenter(width));
                foreach (var item in entry.Body ?? new())
                {
                    foreach (var name in item.Name.SplitByLines(width))
                        res.AppendLine(name.AlignLeft(width));
                    var amount = $"{item.Amount.ToStringInvariant("0.000")} x {item.Price.ToStringInvariant("N2")}";
                    // The value's field width is the line width minus the length of the left text,
                    // which right-aligns the value to the line end. On 80-character paper, "2.000
                    // x 15.50" is 13 characters, so the format becomes {0}{1, 67}.
                    res.AppendFormat($"{{0}}{{1, {width - amount.Length}}}\n", amount, $"{item.Cost.ToStringInvariant("N2")} {item.Letters}");
                    // A discount row appears only for a positive discount. The 6 is the length of
                    // the ЗНИЖКА label, so the minus-signed sum ends at the line edge.
                    if (item.DiscountSum > 0)
                        res.AppendFormat($"ЗНИЖКА{{0, {width - 6}}}\n", "-" + item.DiscountSum.ToStringInvariant("N2"));
                }
                res.AppendLine(separator);
                foreach (var tax in entry.Tax ?? new())
                {
                    var name = $"{tax.Name} {tax.Letter} {tax.Percent.ToStringInvariant("N2")}%";
                    res.AppendFormat($"{{0}}{{1, {width - name.Length}}}\n", name, tax.Sum.ToStringInvariant("N2"));
                }
            }
            else
            {
                res.AppendLine((head.DocumentType switch
                {
                    DocumentType.OpenShift => "ВІДКРИТТЯ ЗМІНИ",
                    DocumentType.CloseShift => "ЗАКРИТТЯ ЗМІНИ",
                    DocumentType.OfflineBegin => "ПОЧАТОК ОФЛАЙН СЕСІЇ",
                    DocumentType.OfflineEnd => "ЗАВЕРШЕННЯ ОФЛАЙН СЕСІЇ",
                    _ => head.DocumentSubType == CheckDocumentSubType.ServiceIssue ? "СЛУЖБОВА ВИДАЧА" : "СЛУЖБОВЕ ВНЕСЕННЯ"
                }).AlignCenter(width));
            }

            // Totals print only when the receipt has a total. The no-rounding and rounding rows
            // appear only when RoundSum is nonzero, and 16, 12 and 4 are the lengths of their
            // labels.
            if (entry.Total != null)
            {
                if (entry.Total.RoundSum != decimal.Zero)
                {
                    res.AppendFormat($"БЕЗ ЗАОКРУГЛЕННЯ{{0, {width - 16}}}\n", entry.Total.NoRoundSum.ToStringInvariant("N2"));
                    res.AppendFormat($"ЗАОКРУГЛЕННЯ{{0, {width - 12}}}\n", entry.Total.RoundSum.ToStringInvariant("N2"));
                }
                res.AppendFormat($"СУМА{{0, {width - 4}}}\n", entry.Total.TotalSum.ToStringInvariant("N2"));
            }
            foreach (var pay in entry.Pay ?? new())
            {
                // Each payment prints the amount the customer provided, not its sum, followed by a
                // change row when Remains is nonzero.
                res.AppendFormat($"{{0}}{{1, {width - pay.Name.Length}}}\n", pay.Name, pay.Provided.ToStringInvariant("N2"));
                if (pay.Remains != decimal.Zero)
                    res.AppendFormat($"РЕШТА{{0, {width - 5}}}\n", pay.Remains.ToStringInvariant("N2"));
            }

            res.AppendLine(separator);
            res.AppendLine(("ЧЕК № " + head.FiscalNumber + " " + (head.Offline ? "ОФЛАЙН" : "ОНЛАЙН")).AlignCenter(width));
            res.AppendLine($"{head.Date:dd-MM-yyyy} {head.Time:HH:mm:ss}".AlignCenter(width));
            res.AppendLine($" ФН ПРРО {head.FiscalrroNumber}".AlignLeft(width));
            res.AppendLine((" " + receipt.TinName + " " + head.Tin).AlignLeft(width));
            res.AppendLine((" Касир: " + head.CashierName).AlignLeft(width));
            res.AppendLine(separator);
            // Footer lines follow the same rule as the header lines, so a null settings object
            // prints no footer lines and FooterAlign is never read.
            foreach (var line in (settings?.FooterLines ?? string.Empty).Split('\n').Where(l => l.Length > 0))
            foreach (var item in line.SplitByLines(width))
                res.AppendLine(item.AlignLine(width, settings.FooterAlign));
            res.AppendLine((head.TestMode == true ? "ТЕСТОВИЙ ЧЕК" : "ФІСКАЛЬНИЙ ЧЕК").AlignCenter(width));
            return res.ToString();
        }
    }
}
