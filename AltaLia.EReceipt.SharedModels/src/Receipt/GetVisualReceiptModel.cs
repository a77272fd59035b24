/*
 * Identifies a receipt by registrar and receipt fiscal numbers, with a paper width for its visual
 * form and an optional company.
 */
using System;
using AltaLia.EReceipt.SharedModels.Enums;

namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class GetVisualReceiptModel
    {
        public long PRROFiscalNumber { get; set; }

        public string ReceiptFiscalNumber { get; set; }

        public PaperWidth PaperWidth { get; set; }

        public Guid? CompanyId { get; set; }
    }
}
