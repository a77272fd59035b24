/*
 * Wraps the company endpoints: listing, fetching by id, creating from multipart form data, and
 * deleting. Each call sets the TokenModel's bearer token on the client's default headers. A
 * non-2xx response goes to HandleErrorMessages before null or false is returned.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class CompaniesHttpService : BaseHttpService
    {
        public CompaniesHttpService(System.Net.Http.IHttpClientFactory httpClient, IErrorMessageHandlingService errorMessageHandling) 
            : base(httpClient, errorMessageHandling, "Company")
        {
        }

        /// <summary>
        /// Returns null, not an empty list, after an error, so callers can tell a failure apart
        /// from a user with no companies.
        /// </summary>
        public async Task<List<CompanyEntity>> GetCompanies(TokenModel token)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var response = await HttpClient.GetAsync($"api/{Controller}/GetAll/");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<List<CompanyEntity>>();

            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// A failed lookup returns null after reporting, so an unknown id and a server error look
        /// alike to the caller.
        /// </summary>
        public async Task<CompanyEntity> GetById(TokenModel token, string companyId)
        {

            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var response = await HttpClient.GetAsync($"api/{Controller}/GetById/{companyId}");
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<CompanyEntity>();

            HandleErrorMessages(response);
            return null;
        }

        /// <summary>
        /// The company model is converted to multipart content, as for certificate creation.
        /// Success is judged only by the 2xx status, and the body is not read.
        /// </summary>
        public async Task<bool> AddCompany(CompanyCreateSendModel company,
            TokenModel token)
        {
            var httpContent = company.ToMultipartFormDataContent();

            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/Create/", httpContent);

            if (response.IsSuccessStatusCode)
                return response.IsSuccessStatusCode;

            HandleErrorMessages(response);
            return false;
        }

        /// <summary>
        /// The Guid is written into the route in its default hyphenated form. Success is the 2xx
        /// status, not a value read from the body, unlike the certificate Delete, which reads a
        /// bool.
        /// </summary>
        public async Task<bool> DeleteCompany(Guid id, TokenModel token)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var response = await HttpClient.DeleteAsync($"api/{Controller}/Delete/{id}");
            if (response.IsSuccessStatusCode)
                return response.IsSuccessStatusCode;

            HandleErrorMessages(response);
            return false;
        }
    }
}
