/*
 * Carries the hardware id, checkout count and license identifier, and serves as the base of the
 * create-license model.
 */
namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels
{
    public class RequestLicenseModel
    {
        public string HardwareId { get; set; }

        public int CheckOutCount { get; set; }

        public string LicenseIdentifier { get; set; }
    }
}
