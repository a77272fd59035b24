/*
 * Identifies a checkout by device hardware id and fiscal number.
 */
namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels
{
    public class GetCheckoutStatusModel
    {
        public string DeviceHardwareId { get; set; }

        public long FiscalNumber { get; set; }
    }
}
