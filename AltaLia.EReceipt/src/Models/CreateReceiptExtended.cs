/*
 * Extends the receipt-creation model with a recipient email address and a flag for sending the
 * receipt file.
 */
using AltaLia.Prro.Core.Models.Receipt;

namespace AltaLia.EReceipt.Models;

public class CreateReceiptExtended : CreateReceiptModel
{
    public string RecipientEmailAddress { get; set; }
    public bool IsNeedToSendReceiptFile { get; set; }
}
