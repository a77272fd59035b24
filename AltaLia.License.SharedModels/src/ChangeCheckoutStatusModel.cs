/*
 * Plain settable data holder naming a license issue value and its type, a fiscal number, a device
 * identifier and an active flag.
 */
namespace AltaLia.License.SharedModels
{
    public class ChangeCheckoutStatusModel
    {
        public string? LicenseIssueValue { get; set; }
        /// <summary>
        /// Unset, this is Email, the enum's zero member.
        /// </summary>
        public LicenseIssueType LicenseIssueType { get; set; }
        public long FiscalNumber { get; set; }
        public string? DeviceIdentifier { get; set; }
        public bool IsActive { get; set; }
    }
}
