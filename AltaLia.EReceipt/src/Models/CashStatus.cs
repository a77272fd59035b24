/*
 * Carries a fiscal number together with an initial and a final balance.
 */
namespace AltaLia.EReceipt.Models
{
    public class CashStatus
    {
        public decimal InitialBalance { get; set; }
        public decimal FinalBalance { get; set; }
        public string FiscalNumber { get; set; }
    }
}
