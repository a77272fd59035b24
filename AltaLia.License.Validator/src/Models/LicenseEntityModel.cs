/*
 * A stored pair linking a license issue value to its encrypted license token.
 */
namespace AltaLia.License.Validator.Models
{
	public class LicenseEntityModel
	{
		public string LicenseIssueValue { get; set; }
		public string Token { get; set; }
	}
}
