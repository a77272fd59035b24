/*
 * Adds a registrar entry and a name to extended receipt info, and exposes QrLink as a fiscal
 * cabinet URL for that entry.
 */
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.Receipt;

namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class ReceiptExtended : ReceiptExtendedInfo
    {
        public IRegistrarEntry Receipt { get; set; }

        public string TinName { get; set; }

        public string QrLink => GetFiscalCabinetUrl();

        /// <summary>
        /// Only a ReceiptBase entry yields a URL; any other type, or a null Receipt, gives an empty
        /// string.
        /// </summary>
        private string GetFiscalCabinetUrl()
        {
            if (Receipt is ReceiptBase receipt)
            {
                return (receipt).GetFiscalCabinetUrl();
            }

            return string.Empty;
        }
    }
}
