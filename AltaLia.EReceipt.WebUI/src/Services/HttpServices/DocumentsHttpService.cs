/*
 * Wraps the document endpoints: tax office placings, KATOTTG lookups, tickets, default PRRO and
 * cashier form data, filtered report and ticket searches, PDF download and form registration. None
 * of these calls sets an Authorization header, so each request carries whatever default header the
 * client already has. None calls HandleErrorMessages, so a failed response reports no error and is
 * replaced by an empty list for lookups, null for single objects and searches, or false for
 * registrations. Searches and registrations post Json.NET UTF-8 JSON, while the rest are GETs with
 * parameters in the path.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using AltaLia.EReceipt.SharedModels.Documents;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.Prro.Core.Settings;
using AltaLia.Prro.Documents.Models.KATOTTG;
using AltaLia.Prro.Documents.Models.XmlForms;
using AltaLia.Prro.Dto.Report;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class DocumentsHttpService : BaseHttpService
    {
        public DocumentsHttpService(System.Net.Http.IHttpClientFactory httpClient, ILogger<AuthHttpService> logger, IErrorMessageHandlingService errorMessageHandling) 
            : base(httpClient, errorMessageHandling, "Documents")
        {
        }

        /// <summary>
        /// An empty list is returned on failure, so callers cannot tell an error from a server that
        /// lists no regions.
        /// </summary>
        public async Task<List<Region>> GetTaxDepartments()
        {
            var response = await HttpClient.GetAsync($"api/{Controller}/GetTaxOfficePlacing");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<Region>>();

            return new List<Region>();
        }

        /// <summary>
        /// The body is decoded through ReadAsAsync's media formatters rather than read as raw
        /// bytes, so the server must send it in a format those formatters accept. Null means the
        /// request failed.
        /// </summary>
        public async Task<byte[]> GetPdfReportById(Guid id, Guid companyId)
        {
            var response = await HttpClient.GetAsync($"api/{Controller}/GetPdfDocumentById/{id}/{companyId}");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<byte[]>();

            return null;
        }

        /// <summary>
        /// Returns the child items of the given code; a failure gives an empty list, the same as a
        /// code with no children.
        /// </summary>
        public async Task<List<KATOTTGItem>> GetKATOTTGByParentId(string code)
        {
            var response = await HttpClient.GetAsync($"api/{Controller}/GetKATOTTGByParentId/{code}");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<KATOTTGItem>>();

            return new List<KATOTTGItem>();
        }

        /// <summary>
        /// Follows the same failure rule as the child lookup, and this route takes no parameter.
        /// </summary>
        public async Task<List<KATOTTGItem>> GetRegionKATOTTG()
        {
            var response = await HttpClient.GetAsync($"api/{Controller}/GetRegionKATOTTG/");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<KATOTTGItem>>();

            return new List<KATOTTGItem>();
        }

        /// <summary>
        /// Lists tickets for one company and serial number, both placed in the path; the result is
        /// empty on failure.
        /// </summary>
        public async Task<List<Ticket>> GetTickets(Guid companyId, string serialNumber)
        {
            var response = await HttpClient.GetAsync($"api/{Controller}/GetTickets/{companyId}/{serialNumber}");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<Ticket>>();

            return new List<Ticket>();
        }

        /// <summary>
        /// Returns null on failure, unlike the list lookups above, so the form data must be checked
        /// before use.
        /// </summary>
        public async Task<CreatePrroForm> GetDefaultPrroFormData(Guid companyId, string serialNumber)
        {
            var response = await HttpClient.GetAsync($"api/{Controller}/GetDefaultPrroFormData/{companyId}/{serialNumber}");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<CreatePrroForm>();

            return null;
        }

        /// <summary>
        /// Follows the same null-on-failure rule as the PRRO default form.
        /// </summary>
        public async Task<CreateCashierForm> GetDefaultCashierFormData(Guid companyId, string serialNumber)
        {
            var response = await HttpClient.GetAsync($"api/{Controller}/GetDefaultCashierFormData/{companyId}/{serialNumber}");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<CreateCashierForm>();

            return null;
        }

        /// <summary>
        /// A failed search returns null rather than an empty list, so null and "no matches" stay
        /// distinct here.
        /// </summary>
        public async Task<List<Report>> GetDocumentsByFilter(DocumentsFilterModel filter)
        {
            var obj = JsonConvert.SerializeObject(filter);
            HttpContent httpContent = new StringContent(obj, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/GetDocumentsByFilter/", httpContent);
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<Report>>();
            return null;
        }

        /// <summary>
        /// Posts the same filter model as the report search and follows its null-on-failure rule.
        /// </summary>
        public async Task<List<Ticket>> GetTicketsByFilter(DocumentsFilterModel filter)
        {
            var obj = JsonConvert.SerializeObject(filter);
            HttpContent httpContent = new StringContent(obj, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/GetTicketsByFilter/", httpContent);
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<Ticket>>();
            return null;
        }

        /// <summary>
        /// Success returns the bool from the body, so a 2xx reply carrying false reads the same as
        /// a failed request.
        /// </summary>
        public async Task<bool> RegisterPrroForm(ExtendedCreatePrroForm prroForm)
        {
            var obj = JsonConvert.SerializeObject(prroForm);
            HttpContent httpContent = new StringContent(obj, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/RegisterPrroForm", httpContent);
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<bool>();
            return false;
        }

        /// <summary>
        /// The parameter is named prroForm as in RegisterPrroForm, but here it holds a cashier form
        /// posted to RegisterCashierForm.
        /// </summary>
        public async Task<bool> RegisterCashierForm(ExtendedCreateCashierForm prroForm)
        {
            var obj = JsonConvert.SerializeObject(prroForm);
            HttpContent httpContent = new StringContent(obj, Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync($"api/{Controller}/RegisterCashierForm", httpContent);
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<bool>();
            return false;
        }
    }
}
