using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.Prro.Documents.Models.Receipt;

namespace AltaLia.EReceipt.SharedModels.ReceiptResponse
{
    /// <summary>
    /// A receipt as the API returns it (ReceiptExtended), its document read as the check it is, so
    /// its lines, taxes, payments and total can be shown.
    /// </summary>
    public class ReceiptExtendedResponse : ReceiptExtended
    {
        public new ReceiptBase Receipt
        {
            get => (ReceiptBase)base.Receipt;
            set => base.Receipt = value;
        }
    }
}
