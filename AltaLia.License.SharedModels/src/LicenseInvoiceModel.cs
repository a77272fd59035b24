/*
 * Data holder for a checkout count together with a license issue value and its type.
 */
namespace AltaLia.License.SharedModels
{
    public class LicenseInvoiceModel
    {
        public int CheckOutCount { get; set; }
        public string? LicenseIssueValue { get; set; }
        public LicenseIssueType LicenseIssueType { get; set; }
    }
}
