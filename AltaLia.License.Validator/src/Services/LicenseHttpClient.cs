/*
 * Binds the base license client to the SyvaVioLicense controller route.
 */
using System.Net.Http;

namespace AltaLia.License.Validator.Services
{
	internal class LicenseHttpClient : BaseLicenseHttpClient
	{
		public LicenseHttpClient(HttpClient httpClient):base (httpClient, "SyvaVioLicense")
		{
		}
	}
}
