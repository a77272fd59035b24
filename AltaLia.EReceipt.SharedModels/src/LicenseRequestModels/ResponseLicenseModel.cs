/*
 * Returns a license status value together with a token string.
 */
using AltaLia.EReceipt.SharedModels.LicenseRequestModels.Enums;

namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels
{
    public class ResponseLicenseModel
    {
        public LicenseStatusType Status { get; set; }

        public string Token { get; set; }
    }
}
