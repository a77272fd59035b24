/*
 * Results of checking a stored license: missing, valid, expired trial, identifier mismatch.
 */
namespace AltaLia.License.Validator.Enums
{
    public enum LicenseValidationResult
    {
        InvalidLicense,
        Valid,
        DateExpired,
        LicenseIdentifierInvalid
    }
}
