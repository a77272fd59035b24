/*
 * Internal class with public string fields for a previous refund number and a new fiscal number.
 */
using AltaLia.Prro.Core.Models.Receipt;

namespace AltaLia.EReceipt.Models.Support
{
    class RefundNumber
    {
        public string PreviousRefundNumber;
        public string NewFiscalNumber;
        public RefundNumber()
        {
            
        }
    }
}
