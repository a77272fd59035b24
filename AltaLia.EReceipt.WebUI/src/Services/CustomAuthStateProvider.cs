/*
 * Builds the Blazor authentication state from a TokenModel kept in protected browser storage. An
 * expired token is deleted; a live one may be refreshed through the auth HTTP service, turned into
 * claims and, for roles other than ADMIN and SUPPORT, tied to a company through CompaniesService
 * before the user counts as signed in. FirstLoad is shared by GetAuthenticationStateAsync and
 * RefreshToken and decides whether a state check also refreshes. Failed refreshes, failed company
 * lookups and caught exceptions end in MakeUserAnonymous, which removes the stored token and
 * broadcasts an empty principal.
 */
using System.Security.Claims;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;

namespace AltaLia.EReceipt.WebUI.Services
{
    public class CustomAuthStateProvider : AuthenticationStateProvider
    {
        private readonly ProtectedLocalStorage _localStorageService;
        private readonly CompaniesService _companiesService;
        private readonly AuthHttpService _authHttpService;
        private readonly ILogger<CustomAuthStateProvider> _logger;
        /// <summary>
        /// Starts true so the first state check after the provider is created refreshes the token;
        /// RefreshToken flips it on each call instead of setting it false.
        /// </summary>
        public bool FirstLoad { get; set; } = true;

        public CustomAuthStateProvider(ProtectedLocalStorage localStorageService, AuthHttpService authHttpService, ILogger<CustomAuthStateProvider> logger, CompaniesService companiesService)
        {
            _localStorageService = localStorageService;
            _authHttpService = authHttpService;
            _logger = logger;
            _companiesService = companiesService;
        }

        /// <summary>
        /// Refreshes the access token using the provided token.
        /// If no token is provided, it retrieves the token from the local storage.
        /// </summary>
        /// <param name="token">The token to refresh. If null, the token is retrieved from the local storage.</param>
        /// <returns>The refreshed token if successful, otherwise null.</returns>
        public async Task<TokenModel?> RefreshToken(TokenModel? token = null)
        {
            token ??= (await _localStorageService.GetAsync<TokenModel>("TokenModel")).Value;
            
            // With no argument and no token in storage, ArgumentNullException is thrown, so
            // callers of the parameterless form must be ready to catch it.
            if (token == null) throw new ArgumentNullException("token");
            var refreshedToken = await _authHttpService.RefreshToken(token);
            if (refreshedToken != null)
                await _localStorageService.SetAsync("TokenModel", refreshedToken);
            if (refreshedToken == null)
                MakeUserAnonymous();
            // Example: FirstLoad is true, a state check refreshes and flips it to false, so later
            // checks skip the refresh; a refresh from TryRefreshAccessToken flips it back to true,
            // and the next state check refreshes again. The flip also happens when the refresh
            // returns null.
            FirstLoad = !FirstLoad;
            return refreshedToken;
        }

        /// <summary>
        /// Gets the authentication state asynchronously.
        /// </summary>
        /// <returns>The authentication state.</returns>
        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            AuthenticationState state = new AuthenticationState(new ClaimsPrincipal());
            try
            {
                var tokenStorageResult = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                var token = tokenStorageResult.Value;
                    // The expired token is removed here, and because the next condition needs
                    // Expires at or after now, the state for it stays an empty principal.
                    if (token != null && token.Expires < DateTime.UtcNow)
                        await _localStorageService.DeleteAsync("TokenModel");

                    if (token != null && !string.IsNullOrEmpty(token.AccessToken) &&
                        token.Expires >= DateTime.UtcNow)
                    {
                        // The auth service is called only while FirstLoad is set; otherwise the
                        // stored token is used as it is until it expires.
                        if (FirstLoad)
                        {
                            token = await RefreshToken(token);
                            if (token == null)
                            {
                                MakeUserAnonymous();
                                return new AuthenticationState(new ClaimsPrincipal());
                            }
                        }

                        // Two Name claims are added with UserName first, so ClaimsIdentity.Name
                        // returns UserName; the expiry claim holds only the date part, formatted
                        // in the current culture.
                        var claims = new List<Claim>()
                        {
                            new Claim(ClaimTypes.Name, token.UserName),
                            new Claim(ClaimTypes.Name, token.FirstName),
                            new Claim(ClaimTypes.Surname, token.LastName),
                            new Claim(ClaimTypes.Role, token.Role),
                            new Claim(ClaimTypes.Expired, token.Expires.ToLongDateString()),
                        };
                        // The role check is exact and case-sensitive; any other role must resolve
                        // its CompanyId through ChangeCompany, which returns false when the lookup
                        // gives null and otherwise makes it AppState's current company.
                        if (token.Role != "ADMIN" && token.Role != "SUPPORT")
                        {
                            var result = await _companiesService.ChangeCompany(token.CompanyId, token);
                            if (!result)
                            {
                                MakeUserAnonymous();
                                return new AuthenticationState(new ClaimsPrincipal());
                            }
                        }
                        
                        var identity = new ClaimsIdentity(claims, "Token");
                        state = new AuthenticationState(new ClaimsPrincipal(identity));
                    }

            }
            catch (Exception exc)
            {
                _logger.LogDebug("[fail] - (CustomAuthStateProvider - GetAuthenticationStateAsync) - " + exc.Message);
                MakeUserAnonymous();
            }
            // Every path that reaches this line notifies listeners, the catch included, so
            // subscribers hear about each state check and not only about changes.
            NotifyAuthenticationStateChanged(Task.FromResult(state));
            return state;
        }

        /// <summary>
        /// Makes the user anonymous.
        /// </summary>
        public void MakeUserAnonymous()
        {
            // The finally block broadcasts an empty principal whatever happens while removing the
            // token.
            try
            {
                try
                {
                    _localStorageService.DeleteAsync("TokenModel");
                }
                catch (Exception exc)
                {
                    _logger.LogDebug("[fail] - (CustomAuthStateProvider - MakeUserAnonymous) - " + exc.Message);
                }
             
            }
            finally
            {
                var anonymous = new AuthenticationState(new ClaimsPrincipal());
                NotifyAuthenticationStateChanged(Task.FromResult(anonymous));
            }
        }
        /// <summary>
        /// Tries to refresh the access token and returns the new access token if successful.
        /// </summary>
        /// <returns>The new access token if successful, null otherwise.</returns>
        public async Task<string?> TryRefreshAccessToken()
        {
            try
            {
                var token = await _localStorageService.GetAsync<TokenModel>("TokenModel");
                if (!token.Success || token.Value == null) return null;
                var tokenData = token.Value;
                    
                // Only a token whose expiry has passed is refreshed; an unexpired token's access
                // token is returned as stored.
                if (tokenData.Expires <= DateTime.UtcNow)
                {
                    tokenData = await RefreshToken(tokenData);
                    // If the refresh fails, the user is made anonymous and the stored token is
                    // deleted.
                    if (tokenData == null)
                        MakeUserAnonymous();
                }
                    
                return tokenData.AccessToken;           
            }
            catch (Exception)
            {
                // Any exception, including ArgumentNullException or one raised during the refresh,
                // signs the user out before null is returned.
                MakeUserAnonymous();

                return null;
            }
        }
    }
}
