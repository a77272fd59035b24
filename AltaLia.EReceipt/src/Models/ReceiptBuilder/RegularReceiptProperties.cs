/*
 * Extends the common receipt properties for a regular sale with item, rounding, tax, without-VAT,
 * partial-payment and current-date values, each held as a string.
 */
namespace AltaLia.EReceipt.Models.ReceiptBuilder
{
    public class RegularReceiptProperties : CommonProperties
    {
        public string ReceiptItems { get; set; }
        /// <summary>
        /// Sits beside ReceiptTotalNoRound and RoundSum and, like them, is text rather than a bool
        /// or a number.
        /// </summary>
        public string HasRound { get; set; }
        public string ReceiptTotalNoRound { get; set; }
        public string RoundSum { get; set; }
        public string Taxes { get; set; }
        public string HasShowWithoutVatRow { get; set; }
        public string PartPaySum { get; set; }
        public string HasPartPaySum { get; set; }
        public string PartPayName { get; set; }
        public string CurrentDate { get; set; }
    }
}
