/*
 * Pairs an extended receipt with the optional company it belongs to.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class ReceiptSendModel
    {
        public Guid? CompanyId { get; set; }

        public ReceiptExtended Receipt { get; set; }
    }
}
