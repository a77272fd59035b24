/*
 * Input keyed by code and name, with a total amount, FiscalPayment details and a recipient email
 * address.
 */
using AltaLia.Prro.Core.Models.Receipt;

namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class CreateCashWithdrawal
    {
        public string Code { get; set; }

        public decimal TotalAmount { get; set; }

        public string Name { get; set; }

        public FiscalPayment PaymentInfo { get; set; }

        public string RecipientEmailAddress { get; set; }
    }
}
