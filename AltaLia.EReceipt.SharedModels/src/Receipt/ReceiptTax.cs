/*
 * One tax total line in the same shape as ReceiptExcise, with Type fixed at 0, Letter mirroring
 * TaxCode and Sign always false.
 */
namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class ReceiptTax
    {
        public int Id { get; set; }

        public string TaxCode { get; set; }

        public decimal? TaxPrc { get; set; }

        public decimal? TaxSum { get; set; }

        public decimal? TurnOver { get; set; }

        public int Type => 0;

        public string Name { get; set; }

        public string Letter => TaxCode;

        public bool Sign => false;
    }
}
