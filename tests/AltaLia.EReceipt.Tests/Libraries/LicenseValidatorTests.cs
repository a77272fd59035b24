/*
 * Works on the static LicenseValidatorHelper. After the default identifier type is set and an
 * empty licence list is loaded, an EDRPOU has an invalid status. Loading a made-up 64-byte token
 * for that EDRPOU throws, and its status stays invalid.
 */
using AltaLia.License.Validator.Enums;
using AltaLia.License.Validator.Helpers;
using AltaLia.License.Validator.Models;
using Xunit;

namespace AltaLia.EReceipt.Tests.Libraries;

public class LicenseValidatorTests
{
    [Fact]
    public void UnknownLicenseIsInvalidAndForeignTokenIsRefused()
    {
        // The helper keeps its state in static members, so it is configured before any check.
        LicenseValidatorHelper.SetLicenseConfigurations(new LicenseConfigurations { LicenseIdentifierType = LicenseIdentifierType.Default });
        LicenseValidatorHelper.ReloadLicenses(new List<LicenseEntityModel>());

        Assert.Equal(LicenseValidationResult.InvalidLicense, LicenseValidatorHelper.GetLicenseStatus("12345678"));
        Assert.False(LicenseValidatorHelper.IsValid("12345678"));
        var token = Convert.ToBase64String(new byte[64]);
        Assert.ThrowsAny<Exception>(() => LicenseValidatorHelper.ReloadLicense("12345678", token));
        Assert.Equal(LicenseValidationResult.InvalidLicense, LicenseValidatorHelper.GetLicenseStatus("12345678"));
    }
}
