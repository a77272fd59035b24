/*
 * One excise total line whose type, name, letter and sign are fixed or derived, with Letter
 * mirroring ExciseCode.
 */
namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class ReceiptExcise
    {
        public string ExciseCode { get; set; }

        public decimal? ExcisePrc { get; set; }

        public decimal? ExciseSum { get; set; }

        public decimal? TurnOver { get; set; }

        /// <summary>
        /// Fixed at 1, whereas ReceiptTax returns 0.
        /// </summary>
        public int Type => 1;

        public string Name => "Акциз";

        public string Letter => ExciseCode;

        public bool Sign => false;
    }
}
