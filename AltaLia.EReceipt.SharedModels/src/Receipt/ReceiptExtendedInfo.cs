using System;

namespace AltaLia.EReceipt.SharedModels.Receipt
{
    /// <summary>
    /// What is kept about a receipt beside the fiscal document: where it was sent by e-mail.
    /// </summary>
    public class ReceiptExtendedInfo
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string RecipientEmailAddress { get; set; }
    }
}
