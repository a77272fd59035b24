/*
 * Instance contract mirroring SessionHelper: a one-time Init with client id, issue type and
 * optional hardware id, the resulting session id, and calls that change checkout status or
 * reassign checkouts.
 */
using AltaLia.License.SharedModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AltaLia.License.Validator.Interfaces
{
    public interface ISessionHelperService
    {
        bool IsAlreadyInit { get; }
        string SessionId { get; }

        Task Init(int clientId, LicenseIssueType type = LicenseIssueType.Email, string hardwareId = "");

        Task<bool> ChangeCheckoutSession(IEnumerable<long> checkouts);

        Task<bool> ChangeCheckoutStatus(ChangeCheckoutStatusModel checkout);
    }
}
