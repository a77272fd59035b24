/*
 * Holds the old and the new hardware id.
 */
namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels
{
    public class ChangeLicense
    {
        public string OldHardwareId { get; set; }

        public string NewHardwareId { get; set; }
    }
}
