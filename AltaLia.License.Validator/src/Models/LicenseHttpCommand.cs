/*
 * Describes one license server request: controller name, HTTP method, URI and body content.
 */
using AltaLia.License.Validator.Enums;

namespace AltaLia.License.Validator.Models
{
	public class LicenseHttpCommand
	{
		public string Controller { get; set; } = "SyvaVioLicense";
		public HttpRequestType RequestType { get; set; }
		public string Uri { get; set; }

		public object Content { get; set; }
	}
}
