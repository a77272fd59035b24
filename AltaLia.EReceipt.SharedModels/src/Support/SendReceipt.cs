/*
 * Names a registrar fiscal number and a user for sending receipts.
 */
namespace AltaLia.EReceipt.SharedModels.Support
{
    public class SendReceipt
    {
        public long FiscalNumberPrro { get; set; }

        public string UserId { get; set; }
    }
}
