/*
 * Carries an EDRPOU together with a hardware id.
 */
namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels
{
    public class ChangeCompanyId
    {
        public string EDRPOU { get; set; }

        public string HardwareId { get; set; }
    }
}
