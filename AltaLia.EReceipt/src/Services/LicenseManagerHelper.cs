/*
 * Client for the license server: every public method first pings the host of the client's base
 * address with a 3 s timeout and then sends one request. Any failure, whether an unreachable host,
 * a non-success status or an exception, is logged when it is an exception and collapsed into a
 * neutral value: null, an empty list or false. Callers therefore cannot tell an offline server
 * from a rejected request. The base class receives the named client and a controller name that
 * fills {Controller} in every request path.
 */
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.Services.HttpService;
using AltaLia.License.SharedModels;
using AltaLia.License.Validator.Interfaces;
using AltaLia.PDFHelper;
using AltaLia.Prro.Dto.Receipt;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.Services
{
    public class LicenseManagerHelper : BaseHttpService, ILicenseManagerHelper
    {
        /// <summary>
        /// Takes the named client "license" from the factory, so its base address and settings come
        /// from that registration; the string passed to the base becomes Controller in the URLs
        /// below.
        /// </summary>
        public LicenseManagerHelper(IHttpClientFactory httpClient, ILogger<LicenseManagerHelper> logger) : base(httpClient.CreateClient("license"), "SyvaVioLicense", logger)
        {
        }

        public async Task<LicenseResponseModel> GetLicense(LicenseIssueType issueType, string licenseIssueValue)
        {
            try
            {
                if (!PingHost(HttpClient.BaseAddress.Host))
                    return null;

                // The enum is sent as its numeric value, so an issueType with value 1 and value
                // "abc" gives /api/{Controller}/GetLicense/1/abc/.
                string requestUri = $"/api/{Controller}/GetLicense/{(int)issueType}/{licenseIssueValue}/";

                var response = await HttpClient.GetAsync(requestUri);
                if (!response.IsSuccessStatusCode)
                    return null;

                // ReadAsAsync deserializes the body using the formatter that matches its content
                // type.
                return await response.Content.ReadAsAsync<LicenseResponseModel>();
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message);
                return null;
            }
        }

        public async Task<List<long>> GetActiveCheckoutsBySessionId(string sessionId)
        {
            try
            {
                // Returns an empty list instead of null on every failure path, so callers can
                // iterate the result without a null check.
                if (!PingHost(HttpClient.BaseAddress.Host))
                    return new List<long>();

                string requestUri = $"/api/{Controller}/GetActiveCheckoutsBySessionId/{sessionId}/";

                var response = await HttpClient.GetAsync(requestUri);

                if (!response.IsSuccessStatusCode)
                    return new List<long>();

                return await response.Content.ReadAsAsync<List<long>>();
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message);
                return new List<long>();
            }
        }



        public async Task<LicenseResponseModel> ChangeCheckoutStatus(ChangeCheckoutStatusModel checkout)
        {
            try
            {
                if (!PingHost(HttpClient.BaseAddress.Host))
                    return null;

                var content = JsonConvert.SerializeObject(checkout);

                var httpContent = new StringContent(content, Encoding.UTF8, "application/json");

                // This path has no leading slash while the GET paths do; relative to BaseAddress
                // the two forms resolve to the same URL only when BaseAddress has no path segment.
                var response = await HttpClient.PostAsync($"api/{Controller}/ChangeCheckoutSessionId/", httpContent);

                if (!response.IsSuccessStatusCode)
                    return null;

                return await response.Content.ReadAsAsync<LicenseResponseModel>();
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Synchronous ICMP ping that blocks the calling thread for up to 3000 ms even inside the
        /// async methods; any exception, such as a host name that cannot be resolved, is logged and
        /// treated as unreachable.
        /// </summary>
        private bool PingHost(string pingAddress)
        {
            var result = false;
            try
            {
                using (var ping = new System.Net.NetworkInformation.Ping())
                {
                    var reply = ping.Send(pingAddress,3000);
                    
                    result = reply != null && reply.Status == System.Net.NetworkInformation.IPStatus.Success;
                }
            }
            catch (Exception e)
            {
                 Logger.LogError(e.Message);
            }
        
        return result;      
        }

        public async Task<bool> ChangeCheckoutsSessionId(ChangeCheckoutsSessionIdModel model)
        {
            try
            {
                if (!PingHost(HttpClient.BaseAddress.Host))
                    return false;

                var content = JsonConvert.SerializeObject(model);

                var httpContent = new StringContent(content, Encoding.UTF8, "application/json"); 
                var response = await HttpClient.PostAsync($"api/{Controller}/ChangeCheckoutsSessionId/", httpContent);

                // Only the status code matters here; the response body is not read.
                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message);
                return false;
            }
        }
    }
}
