/*
 * Parameters for renumbering an offline session's documents: order and local numbers, offline
 * seed, previous document hash, user and registrar, and flags for sending receipts and for
 * changing the fiscal number before re-signing.
 */
namespace AltaLia.EReceipt.SharedModels.Support
{
    public class UpdateReceiptNumber
    {
        public string PreviousDocumentHash { get; set; } = null;

        public long OfflineSessionId { get; set; }

        public long? OrderNumber { get; set; }

        public int? LocalNumber { get; set; }

        public long? OfflineSeed { get; set; }

        public string UserId { get; set; }

        public long FiscalNumberPrro { get; set; }

        public bool IsNeedToSendReceipts { get; set; }

        public bool IsNeedChangeFiscalNumberBeforeResign { get; set; }
    }
}
