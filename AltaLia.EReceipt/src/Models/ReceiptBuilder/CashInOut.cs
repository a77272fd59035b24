/*
 * Receipt properties for a cash in or out operation, adding an Operation string to
 * CommonProperties.
 */
namespace AltaLia.EReceipt.Models.ReceiptBuilder
{
    public class CashInOut : CommonProperties
    {
        public string Operation { get; set; }
    }
}
