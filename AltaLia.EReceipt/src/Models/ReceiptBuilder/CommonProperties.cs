/*
 * Shared values for rendering receipts; CashInOut, CashWithdrawalReceiptProperties and
 * RegularReceiptProperties derive from this class. The four layout sizes are ints, and every other
 * field except PrroFiscalNumber is a string, including the Has- and Is-named markers, so sums,
 * dates and flags arrive already formatted.
 */
namespace AltaLia.EReceipt.Models.ReceiptBuilder
{
    public class CommonProperties
    {
        public int BaseFontSize { get; set; }
        public int HtmlWidth { get; set; }
        public int PriceRowFontSize { get; set; }
        public int BankPayRowFontSize { get; set; }
        public string HeaderPositionClass { get; set; }
        public string FooterPositionClass { get; set; }
        /// <summary>
        /// Has-prefixed markers such as this one, HasPostFiscalComments, HasRemains, HasTin and
        /// HasIpn sit beside the value fields they name.
        /// </summary>
        public string HasHeaderImage { get; set; }
        public string HeaderImage { get; set; }
        public string Header { get; set; }
        public string Address { get; set; }
        public string Cashier { get; set; }
        public string ReceiptNumber { get; set; }
        public string HasPostFiscalComments { get; set; }
        public string PostFiscalComments { get; set; }
        public string ReceiptTotal { get; set; }
        public string HasRemains { get; set; }
        public string RemainsSum { get; set; }
        public string PaidSum { get; set; }
        public string Date { get; set; }
        public string TIN { get; set; }
        /// <summary>
        /// The only nullable numeric field here, so it can be left unset while every other value is
        /// text.
        /// </summary>
        public long? PrroFiscalNumber { get; set; }
        public string Payment { get; set; }
        public string Footer { get; set; }
        public string TinName { get; set; }
        public string Mode { get; set; }
        public string FiscalizationType { get; set; }
        public string Ipn { get; set; }
        public string QrImage { get; set; }
        public string ControlNumber { get; set; }
        public string IsControlNumberVisible { get; set; }
        public string HasTin { get; set; }
        public string HasIpn { get; set; }
    }
}
