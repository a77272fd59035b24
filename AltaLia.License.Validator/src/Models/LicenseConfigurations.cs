/*
 * Holds the license settings that Startup fills from defaults and a caller callback, then shares
 * with LicenseService and the HTTP client setup.
 */
using AltaLia.License.Validator.Enums;
using AltaLia.HardwareId;
using AltaLia.License.SharedModels;

namespace AltaLia.License.Validator.Models
{
	public class LicenseConfigurations
	{
		public string ServerUrl { set; get; }

		public bool GenerateLicenseIdentifierByIssueValue { get; set; }

		public LicenseIdentifierType LicenseIdentifierType { get; set; }

		public DeviceType DeviceType { get; set; }

		public LicenseIssueType LicenseIssuedType { get; set; }
	}
}
