/*
 * Adds a recipient email address and a flag for sending the receipt file to the refund receipt
 * model.
 */
using AltaLia.Prro.Core.Models.Receipt;

namespace AltaLia.EReceipt.Models
{
    public class RefundReceiptExtended : RefundReceiptModel
    {
        public string RecipientEmailAddress { get; set; }
        public bool IsNeedToSendReceiptFile { get; set; }
    }
}
