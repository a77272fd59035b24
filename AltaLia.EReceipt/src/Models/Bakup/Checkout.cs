/*
 * Plain data record for a checkout: id, name, a numeric fiscal number, and active and
 * manual-offline flags.
 */
namespace AltaLia.EReceipt.Models.Bakup
{
    public class Checkout
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public long FiscalNumber { get; set; }
        public bool IsActive { get; set; }
        public bool IsManualOffline { get; set; }
    }
}
