/*
 * Instance contract for server calls around sessions: fetching a license, listing a session's
 * active checkouts, changing a checkout's status, and a ChangeCheckoutsSessionId call that reports
 * its result as a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AltaLia.License.SharedModels;

namespace AltaLia.License.Validator.Interfaces
{
    public interface ILicenseManagerHelper
    {
        Task<LicenseResponseModel?> GetLicense(LicenseIssueType issueType, string licenseIssueValue);

        Task<List<long>> GetActiveCheckoutsBySessionId(string sessionId);

        Task<LicenseResponseModel?> ChangeCheckoutStatus(ChangeCheckoutStatusModel checkout);

        Task<bool> ChangeCheckoutsSessionId(ChangeCheckoutsSessionIdModel model);
    }
}
