/*
 * Wraps one receipt for filter results as a registrar entry plus its canceled and revoked flags,
 * built either empty or from a ReceiptEntity.
 */
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Dto.Receipt;

namespace AltaLia.EReceipt.SharedModels.Receipt.Filters
{
    public class InternalFilterReceiptItem
    {
        public IRegistrarEntry RegistrarEntry { get; set; }

        public bool Canceled { get; set; }
        public bool Revoked { get; set; }

        public InternalFilterReceiptItem() { }

        public InternalFilterReceiptItem(ReceiptEntity receiptEntity)
        {
            RegistrarEntry = receiptEntity.ToRegistrarEntry();
            Canceled = receiptEntity.Canceled;
            // A missing Revoked value counts as not revoked.
            Revoked = receiptEntity.Revoked.HasValue ? receiptEntity.Revoked.Value : false;
        }
    }
}
