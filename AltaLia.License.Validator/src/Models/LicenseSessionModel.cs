/*
 * Session record that SessionHelperService reads from a session file and saves back, holding
 * session id, client id and issue type.
 */
using AltaLia.License.SharedModels;

namespace AltaLia.License.Validator.Models
{
	public class LicenseSessionModel
	{
		public LicenseIssueType Type { get; set; }
		public string SessionId { get; set; }
		public int ClientId { get; set; }

		public LicenseSessionModel(string sessionId, int clientId, 
			LicenseIssueType type = LicenseIssueType.ClientDesktop)
		{
			SessionId = sessionId;
			ClientId = clientId;
			Type = type;
		}
	}
}
