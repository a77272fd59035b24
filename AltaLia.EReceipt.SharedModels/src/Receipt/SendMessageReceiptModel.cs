/*
 * Extends an extended receipt with a paper width, a recipient address string and a flag for
 * sending files.
 */
using AltaLia.EReceipt.SharedModels.Enums;

namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class SendMessageReceiptModel : ReceiptExtended
    {
        public PaperWidth PaperWidth { get; set; }

        public string RecipientAddress { get; set; }

        public bool IsNeedToSendFiles { get; set; }
    }
}
