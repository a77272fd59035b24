/*
 * Holds the configuration and one HttpClient for the callback services, built once in the
 * constructor from CallbackSettings:Url and ApplicationConfiguration:RequestTimeoutMs. Subclasses
 * send through _client and may add a bearer token with AddAuthorization.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Threading.Tasks;

namespace Renrevel.ServiceUpdater.Services.HttpCallbackServices
{
    public class HttpServiceBase
    {
        protected readonly HttpClient _client;
        protected IConfiguration _configuration;
        protected HttpServiceBase(IConfiguration configuration)
        {
            _configuration = configuration;
            var url = _configuration.GetValue<string>("CallbackSettings:Url");
            var requestTimeout = _configuration.GetValue<int>("ApplicationConfiguration:RequestTimeoutMs");
            // A missing or zero timeout setting becomes 10000 ms, that is, 10 seconds.
            if (requestTimeout == 0) requestTimeout = 10000;

            // With no URL the constructor ends early and _client stays null, so any later use of
            // it throws.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            _client = new HttpClient
            {
                BaseAddress = new Uri(url),
                Timeout = TimeSpan.FromMilliseconds(requestTimeout)
            };
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(MediaTypeNames.Application.Json));
        }

        /// <summary>
        /// Sets the bearer token from ApplicationConfiguration:AccessToken on the shared client
        /// when one is configured. It awaits nothing, so it runs synchronously, and its errors only
        /// go to the console.
        /// </summary>
        protected async Task AddAuthorization()
        {
            try
            {
                var accessToken = _configuration.GetValue<string>("ApplicationConfiguration:AccessToken");
                if (!string.IsNullOrEmpty(accessToken))
                {
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("HttpServiceBase AddAuthorization Exception: {0}", e.Message);
            }
        }
    }
}
