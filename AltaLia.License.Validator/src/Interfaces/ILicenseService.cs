/*
 * Contract for a license service keyed by issue value: checkout limits, validity, status and data
 * lookups, reloads from the server or locally, and invoice generation. The two GetLicenseStatus
 * overloads differ in that one is async and takes a reloadIfNotExistLicense flag defaulting to
 * true.
 */
using System.Threading.Tasks;
using AltaLia.License.SharedModels;
using AltaLia.License.Validator.Enums;
using AltaLia.License.Validator.Models;

namespace AltaLia.License.Validator.Interfaces
{
    public interface ILicenseService
    {
        int CheckoutLimit(string licenseIssueValue = "");

        bool IsValid(string licenseIssueValue = "");

        Task<LicenseStatusType?> GenerateLicenseInvoice(int checkoutCount, string licenseIssueValue);

        Task<LicenseStatusType?> ReloadLicenseFromServer(string licenseIssueValue);

        Task<LicenseValidationResult?> ReloadLocalLicense(string licenseIssueValue);

        Task<LicenseValidationResult> GetLicenseStatus(string licenseIssueValue, bool reloadIfNotExistLicense = true);

        LicenseValidationResult GetLicenseStatus(string licenseIssueValue);

        LicenseDataModel GetLicenseData(string licenseIssueValue);
    }
}
