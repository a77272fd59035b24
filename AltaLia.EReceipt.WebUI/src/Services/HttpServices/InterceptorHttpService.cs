/*
 * Hooks handlers onto a shared HttpClientInterceptor. Before a request that already carries an
 * Authorization header, it swaps in a refreshed bearer token. After a failed response, it logs the
 * request path and the response body. RegisterEvent attaches both handlers and DisposeEvent
 * detaches them, and a second RegisterEvent without DisposeEvent attaches each handler twice.
 */
using System.Net.Http.Headers;

using Microsoft.AspNetCore.Components.Authorization;
using Newtonsoft.Json;
using Toolbelt.Blazor;

using AltaLia.Prro.Core.Exceptions;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class InterceptorHttpService
    {
        private readonly HttpClientInterceptor _interceptor;
        private readonly CustomAuthStateProvider _customAuthStateProvider;
        private readonly ILogger<InterceptorHttpService> _logger;

        public InterceptorHttpService(HttpClientInterceptor interceptor, AuthenticationStateProvider customAuthStateProvider, ILogger<InterceptorHttpService> logger)
        {
            _logger = logger;
            _interceptor = interceptor;
            // The cast throws InvalidCastException unless the registered
            // AuthenticationStateProvider is a CustomAuthStateProvider.
            _customAuthStateProvider = (CustomAuthStateProvider)customAuthStateProvider;
        }

        public void RegisterEvent()
        {
            _interceptor.BeforeSendAsync += InterceptBeforeSend;
            _interceptor.AfterSendAsync += InterceptAfterSend;
        }

        private async Task InterceptAfterSend(object sender, HttpClientInterceptorEventArgs e)
        {
            // A missing response makes this expression null rather than false, so only a response
            // that is present and not successful is read and logged.
            if (e.Response?.IsSuccessStatusCode == false)
            {
                var message = await e.Response.Content.ReadAsStringAsync();
                _logger.LogError($"[URL] {e.Request.RequestUri?.PathAndQuery} - [Response] {message}");
            }
        }

        private async Task InterceptBeforeSend(object sender, HttpClientInterceptorEventArgs e)
        {
            // Only requests that already carry an Authorization header are touched. Any URI
            // containing "Refresh" (case-sensitive) is skipped, so the refresh request itself is
            // not fed back into the refresh logic.
            if (e.Request.Headers.Authorization != null
                && !e.Request.RequestUri.AbsoluteUri.Contains("Refresh"))
            {
                var refToken = await _customAuthStateProvider.TryRefreshAccessToken();
                // A null token leaves the request's original header in place.
                if (refToken != null)
                    e.Request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", refToken);
            }
        }

        public void DisposeEvent()
        {
            _interceptor.BeforeSendAsync -= InterceptBeforeSend;
            _interceptor.AfterSendAsync -= InterceptAfterSend;
        }
    }
}
