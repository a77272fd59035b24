/*
 * Extends the report properties with sales figures and a parallel set of Refund-suffixed refund
 * figures, covering taxes, totals, turnover, receipt counts, rounding, sums without VAT and
 * payments, plus cash sales and cash refund values.
 */
namespace AltaLia.EReceipt.Models.ReportBuilder
{
    public class ZReportProperties : CommonProperties
    {
        public string ReportNumber { get; set; }
        public string Taxes { get; set; }
        public string TotalCash { get; set; }
        public string TotalTaxes { get; set; }
        public string TotalTurnoverTax { get; set; }
        /// <summary>
        /// The two receipt counts are uint and are the only numeric fields added here; every amount
        /// is formatted text, so totals cannot be computed from this type without parsing.
        /// </summary>
        public uint ReceiptsCountTax { get; set; }
        public string TaxesRefund { get; set; }
        public string TotalCashRefund { get; set; }
        public string TotalTaxesRefund { get; set; }
        public string TotalTurnoverRefund { get; set; }
        public uint ReceiptsCountRefund { get; set; }

        public string ReceiptsCash { get; set; }
        public string CashSales { get; set; }
        public string CashRefund { get; set; }

        public string RoundAmount { get; set; }
        public string NoRoundAmount { get; set; }

        public string RoundAmountRefund { get; set; }
        public string NoRoundAmountRefund { get; set; }
        public string SumWithoutTaxVat { get; set; }
        public string SumRefundWithoutTaxVat { get; set; }
        public string HasShowWithoutVatRowRefund { get; set; }
        public string HasShowWithoutVatRow { get; set; }
        public string PaymentRefund { get; set; }
        public string Payment { get; set; }
        public string PaymentReceipts { get; set; }
    }
}
