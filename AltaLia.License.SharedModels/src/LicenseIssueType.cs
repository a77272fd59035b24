/*
 * Lists license issue kinds numbered from zero, so Email is the default value.
 */
namespace AltaLia.License.SharedModels
{
    public enum LicenseIssueType
    {
        Email,
        PhoneNumber,
        Company,
        LicenseIdentifier,
        ClientDesktop,
        HardwareId,
        Local
    }
}
