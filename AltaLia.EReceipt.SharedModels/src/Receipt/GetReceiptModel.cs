/*
 * Identifies a receipt by registrar and receipt fiscal numbers, with an optional company and a
 * converter flag that defaults to true.
 */
using System;
namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class GetReceiptModel
    {
        public long PrroFiscalNumber { get; set; }

        public string ReceiptFiscalNumber { get; set; }

        public bool IsNeedToUseConvertors { get; set; } = true;

        public Guid? CompanyId { get; set; }
    }
}
