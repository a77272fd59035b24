/*
 * Loads the companies the stored token can see and makes the first one current in AppState. It
 * reloads them whenever AppState raises its companies-list change event, and it unsubscribes from
 * that event on dispose. Choosing an entry in the UI asks the server to switch companies.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using AltaLia.EReceipt.SharedModels.Company;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services;

namespace AltaLia.EReceipt.WebUI.Shared
{
    public class ChooseCompanyBase : ComponentBase, IDisposable
    {
        #region Inject
        [Inject] private CompaniesService CompaniesService { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected ProtectedLocalStorage LocalStorage { get; set; }
        [Inject] protected AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        #endregion


        #region Property
        private TokenModel _token { get; set; }
        protected List<CompanyEntity> Companies { get; set; } = new List<CompanyEntity>();
        #endregion


        #region OnAfterRenderAsync
        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                var result = await LocalStorage.GetAsync<TokenModel>("TokenModel");
                _token = result.Value;

                // Util.AppState is reached statically and outlives this component, which is why
                // Dispose removes this handler.
                Util.AppState.OnChangeCompaniesList += ListChanged;

                this.Companies = await CompaniesService.GetCompanies(_token);
                // The current company is only set when the list is non-empty. UpdateCompanies
                // passes FirstOrDefault instead, which gives null for an empty list.
                if (Companies.Any())
                {
                    Util.AppState.SetCurrentCompany(Companies.First());
                    this.StateHasChanged();
                }
            }

            await base.OnAfterRenderAsync(firstRender);
        }
        #endregion

        #region Protected Method
        /// <summary>
        /// Reads the token again, so a token replaced since the first render is used.
        /// </summary>
        protected async Task UpdateCompanies()
        {
            var result = await LocalStorage.GetAsync<TokenModel>("TokenModel");
            _token = result.Value;
            Companies = await CompaniesService.GetCompanies(_token);

            Util.AppState.SetCurrentCompany(Companies.FirstOrDefault());

            this.StateHasChanged();
        }

        protected async Task RequestCompanyChange(ChangeEventArgs args)
        {
            // An empty or whitespace selection makes no request.
            if (string.IsNullOrWhiteSpace(args.Value?.ToString()))
                return;

            // Uses the token stored at the last load. A false result leaves the view as it is.
            var result = await CompaniesService.ChangeCompany(args.Value?.ToString(), _token);
            if (!result)
                return;
            this.StateHasChanged();
        }
        #endregion

        #region Listeners
        /// <summary>
        /// Adapts UpdateCompanies to the event's handler signature.
        /// </summary>
        private async Task ListChanged() => await this.UpdateCompanies();

        public void Dispose() => Util.AppState.OnChangeCompaniesList -= ListChanged;
        #endregion
    }
}
