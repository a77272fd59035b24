using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using AltaLia.EReceipt.WebUI.Util;

namespace AltaLia.EReceipt.WebUI.Services
{
    /// <summary>
    /// Besides relaying company calls, this service raises AppState.OnChangeCompaniesList after a
    /// successful change to the list.
    /// </summary>
    public class CompaniesService
    {
        private readonly CompaniesHttpService _managingHttpService;
        private ProtectedLocalStorage _localStorage;

        public CompaniesService(CompaniesHttpService managingHttpService,ProtectedLocalStorage protectedLocalStorage)
        {
            _managingHttpService = managingHttpService;
            _localStorage = protectedLocalStorage;
        }

        /// <summary>
        /// Retrieves the list of companies.
        /// </summary>
        /// <param name="token">The token model.</param>
        /// <returns>The list of companies.</returns>
        public async Task<List<CompanyEntity?>> GetCompanies(TokenModel token)
        {
            return await _managingHttpService.GetCompanies(token) ?? new List<CompanyEntity?>();
        }

        /// <summary>
        /// Adds a new company.
        /// </summary>
        /// <param name="company">The company creation model.</param>
        /// <param name="token">The token model.</param>
        /// <returns>True if the company is added successfully, false otherwise.</returns>
        public async Task<bool> AddCompany(CompanyCreateSendModel company, TokenModel token)
        {
            var res = await _managingHttpService.AddCompany(company, token);
            // Only a successful add or delete fires OnChangeCompaniesList, so subscribers refresh
            // only when the list really changed.
            if (res) AppState.OnChangeCompaniesList?.Invoke();
            return res;
        }

        /// <summary>
        /// Deletes a company by id.
        /// </summary>
        /// <param name="id">The company id.</param>
        /// <param name="token">The token model.</param>
        /// <returns>True if the company is deleted successfully, false otherwise.</returns>
        public async Task<bool> DeleteCompany(Guid id, TokenModel token)
        {
            var res = await _managingHttpService.DeleteCompany(id, token);
            if (res) AppState.OnChangeCompaniesList?.Invoke();
            return res;
        }

        /// <summary>
        /// Changes the current company based on the specified company id.
        /// </summary>
        /// <param name="id">The id of the company.</param>
        /// <param name="token">The token model.</param>
        /// <returns>True if the company is changed successfully, false otherwise.</returns>
        public async Task<bool> ChangeCompany(string id, TokenModel token)
        {
            var company = await _managingHttpService.GetById(token, id);
            // An unknown company leaves storage and the current company unchanged.
            if (company == null) return false;
            // Storage is cleared before the new company is set, keeping the token so the user
            // stays signed in.
            await _localStorage.ClearLocalStorageWithoutToken();
            AppState.SetCurrentCompany(company);
            return true;
        }
    }
}
