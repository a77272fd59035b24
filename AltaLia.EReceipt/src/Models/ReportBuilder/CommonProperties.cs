/*
 * Shared values for rendering reports, inherited by ZReportProperties. It has the same name as the
 * CommonProperties in the ReceiptBuilder namespace but is a separate type, so a file that imports
 * both namespaces must qualify the name. Four layout sizes are ints and every other field is text,
 * including dates, cash amounts and the fiscal number.
 */
namespace AltaLia.EReceipt.Models.ReportBuilder
{
    public class CommonProperties
    {
        public int BaseFontSize { get; set; }
        public int HtmlWidth { get; set; }
        public int PriceRowFontSize { get; set; }
        public int BankPayRowFontSize { get; set; }
        public string HeaderPositionClass { get; set; }
        public string FooterPositionClass { get; set; }
        public string HasHeaderImage { get; set; }
        public string HeaderImage { get; set; }

        public string Header { get; set; }
        public string Address { get; set; }
        public string Cashier { get; set; }
        /// <summary>
        /// A string here, whereas the receipt CommonProperties holds PrroFiscalNumber as a nullable
        /// long.
        /// </summary>
        public string PrroFiscalNumber { get; set; }
        public string TIN { get; set; }
        /// <summary>
        /// Inside this class the name DateTime binds to this string property, so code added here
        /// must write System.DateTime to reach the type.
        /// </summary>
        public string DateTime { get; set; }
        public string Date { get; set; }
        public string LastReceiptNumber { get; set; }
        public string LastReceiptDateTime { get; set; }
        public string ShiftOpenedAt { get; set; }
        public string CashInSafeStart { get; set; }
        public string CashInSafeAdd { get; set; }
        public string CashInSafeRemove { get; set; }
        public string CashInSafeLasts { get; set; }
        public string ReportType { get; set; }
        public string XShift { get; set; }
        public string TinName { get; set; }
        public string Footer { get; set; }
        public string Mode { get; set; }
        public string FiscalizationType { get; set; }
        public string Ipn { get; set; }
    }
}
