/*
 * Async contract for the license server calls, matching LicenseManagerHelper's static endpoint
 * methods but with nullable model results. CreateOrUpdateClient returns the raw response text
 * rather than a parsed model.
 */
using System.Threading.Tasks;
using AltaLia.License.SharedModels;

namespace AltaLia.License.Validator.Interfaces
{
    public interface ILicenseHttpClient
    {
        Task<LicenseResponseModel?> CreateCompany(CreateCompanyModel company);

        Task<string> CreateOrUpdateClient(CreateClientModel client);

        Task<LicenseResponseModel?> CreateOrUpdateClientAndGetLicense(CreateClientModel client);

        Task<LicenseResponseModel?> CreateLicenseInvoice(LicenseInvoiceModel invoice);

        Task<LicenseResponseModel?> ChangeCheckoutStatus(ChangeCheckoutStatusModel checkout);

        Task<LicenseResponseModel?> GetLicense(LicenseIssueType licenseIssueType, string licenseIssueValue);
    }
}
