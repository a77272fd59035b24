/*
 * Wraps the license server's REST API over a shared HttpClient. Each POST method serializes its
 * model to UTF-8 JSON and posts it to /api/{controller}/{action}, while GetLicense carries its
 * arguments in the path instead. Every method throws LicenseManagerExceptions when the response or
 * its content is null. It also throws, with the response body as the message, when the status is
 * not a success code. Otherwise it returns the body, deserialized except in CreateOrUpdateClient,
 * so a null result comes only from a body that deserializes to null. The derived class supplies
 * the controller segment.
 */
using AltaLia.License.Validator.Exceptions;
using System.Net.Http;
using System.Threading.Tasks;
using AltaLia.License.SharedModels;
using Newtonsoft.Json;
using AltaLia.License.Validator.Interfaces;
using System.Text;

namespace AltaLia.License.Validator.Services
{
    public abstract class BaseLicenseHttpClient : ILicenseHttpClient
    {
        /// <summary>
        /// Its BaseAddress must be set, because every request URI built here is relative.
        /// </summary>
        protected readonly HttpClient _httpClient;
        /// <summary>
        /// Route segment placed after /api/ in every request path; LicenseHttpClient fixes it to
        /// SyvaVioLicense.
        /// </summary>
        protected string _controller;

        public BaseLicenseHttpClient(HttpClient httpClient, string controller)
        {
            _httpClient = httpClient;
            _controller = controller;
        }

        public async Task<LicenseResponseModel> CreateCompany(CreateCompanyModel company)
        {
            var companyContent = new StringContent(JsonConvert.SerializeObject(company), Encoding.UTF8, "application/json");

            // The leading slash resolves the path from the host root, so any path part of
            // BaseAddress is replaced; with controller SyvaVioLicense this gives
            // /api/SyvaVioLicense/CreateCompany/.
            string requestUri = $"/api/{_controller}/{nameof(CreateCompany)}/";

            var response = await this._httpClient.PostAsync(requestUri, companyContent);

            // The null-conditional also covers a null response, and the message combines
            // BaseAddress with the relative path.
            if (response?.Content == null)
            {
                throw new LicenseManagerExceptions($"Response from '{_httpClient.BaseAddress}{requestUri}' is null");
            }

            if (!response.IsSuccessStatusCode)
            {
                // A non-success status surfaces the server's body text as the exception message,
                // not the status code.
                throw new LicenseManagerExceptions(await response.Content.ReadAsStringAsync());
            }

            return JsonConvert.DeserializeObject<LicenseResponseModel>(await response.Content.ReadAsStringAsync());
        }

        public async Task<string> CreateOrUpdateClient(CreateClientModel client)
        {
            var clientContent = new StringContent(JsonConvert.SerializeObject(client), Encoding.UTF8, "application/json");

            string requestUri = $"/api/{_controller}/{nameof(CreateOrUpdateClient)}/";

            var response = await this._httpClient.PostAsync(requestUri, clientContent);

            if (response?.Content == null)
            {
                throw new LicenseManagerExceptions($"Response from '{_httpClient.BaseAddress}{requestUri}' is null");
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new LicenseManagerExceptions(await response.Content.ReadAsStringAsync());
            }

            // Unlike the other calls, the body is returned as a raw string without deserializing.
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<LicenseResponseModel> CreateOrUpdateClientAndGetLicense(CreateClientModel client)
        {
            var clientContent = new StringContent(JsonConvert.SerializeObject(client), Encoding.UTF8, "application/json");

            // The action segment here is CreateClientAndGetLicense rather than this method's name,
            // and it has no trailing slash.
            string requestUri = $"/api/{_controller}/CreateClientAndGetLicense";

            var response = await this._httpClient.PostAsync(requestUri, clientContent);

            if (response?.Content == null)
            {
                throw new LicenseManagerExceptions($"Response from '{_httpClient.BaseAddress}{requestUri}' is null");
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new LicenseManagerExceptions(await response.Content.ReadAsStringAsync());
            }

            return JsonConvert.DeserializeObject<LicenseResponseModel>(await response.Content.ReadAsStringAsync());
        }


        public async Task<LicenseResponseModel> CreateLicenseInvoice(LicenseInvoiceModel invoice)
		{
			var invoiceContent = new StringContent(JsonConvert.SerializeObject(invoice),
			Encoding.UTF8,
			"application/json");

            string requestUri = $"/api/{_controller}/{nameof(CreateLicenseInvoice)}";

            var response = await _httpClient.PostAsync(requestUri, invoiceContent);

            if (response?.Content == null)
            {
                throw new LicenseManagerExceptions($"Response from '{_httpClient.BaseAddress}{requestUri}' is null");
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new LicenseManagerExceptions(await response.Content.ReadAsStringAsync());
            }

            return JsonConvert.DeserializeObject<LicenseResponseModel>(await response.Content.ReadAsStringAsync());

        }

        public async Task <LicenseResponseModel> ChangeCheckoutStatus(ChangeCheckoutStatusModel checkout)
        {
            var checkoutContent = new StringContent(JsonConvert.SerializeObject(checkout),
            Encoding.UTF8,
            "application/json");

            string requestUri = $"/api/{_controller}/{nameof(ChangeCheckoutStatus)}";

            var response = await _httpClient.PostAsync(requestUri, checkoutContent);

            if (response?.Content == null)
            {
                throw new LicenseManagerExceptions($"Response from '{_httpClient.BaseAddress}{requestUri}' is null");
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new LicenseManagerExceptions(await response.Content.ReadAsStringAsync());
            }
            return JsonConvert.DeserializeObject<LicenseResponseModel>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The only GET call, with no body; the issue type is sent as its integer, so an enum value
        /// of 2 with issue value abc gives /api/SyvaVioLicense/GetLicense/2/abc.
        /// </summary>
        public async Task <LicenseResponseModel> GetLicense(LicenseIssueType licenseIssueType, string licenseIssueValue)
        {
            string requestUri = $"/api/{_controller}/{nameof(GetLicense)}/{(int)licenseIssueType}/{licenseIssueValue}";
            var response = await this._httpClient.GetAsync(requestUri);

            if (response?.Content == null)
            {
                throw new LicenseManagerExceptions($"Response from '{_httpClient.BaseAddress}{requestUri}' is null");
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new LicenseManagerExceptions(await response.Content.ReadAsStringAsync());
            }

            return JsonConvert.DeserializeObject<LicenseResponseModel>(await response.Content.ReadAsStringAsync());

        }
    }
}
