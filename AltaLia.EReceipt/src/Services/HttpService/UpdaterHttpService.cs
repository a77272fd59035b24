/*
 * Fetches PrroSettings.json as a raw string from the "updater" named HttpClient.
 */
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.Services.HttpService
{
    public class UpdaterHttpService : BaseHttpService
    {   
        public UpdaterHttpService(IHttpClientFactory httpClient, ILogger<UpdaterHttpService> logger)
            : base(httpClient.CreateClient("updater"), "", logger)
        { }

        public async Task<string> GetPrroSettings()
        {
            // Bypasses the base pipeline, so GetStringAsync throws on a non-success status instead
            // of returning null.
            return await HttpClient.GetStringAsync("/PrroSettings.json");
        }
    }
}
