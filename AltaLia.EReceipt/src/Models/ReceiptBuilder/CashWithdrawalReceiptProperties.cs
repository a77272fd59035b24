/*
 * Adds commission text and a string HasCommission marker to the common receipt properties.
 */
namespace AltaLia.EReceipt.Models.ReceiptBuilder
{
    public class CashWithdrawalReceiptProperties : CommonProperties
    {
        public string HasCommission { get; set; }
        public string Commission { get; set; }
    }
}
