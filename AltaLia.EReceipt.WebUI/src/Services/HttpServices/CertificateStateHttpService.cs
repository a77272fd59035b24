using System.Collections.Generic;
using System.Threading.Tasks;
using AltaLia.EReceipt.SharedModels.Certificates.State;
using AltaLia.EReceipt.WebUI.Services.Interfaces;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class CertificateStateHttpService : BaseHttpService
    {
        public CertificateStateHttpService(System.Net.Http.IHttpClientFactory httpClient, IErrorMessageHandlingService errorMessageHandling) 
            : base(httpClient, errorMessageHandling, "CertificateState")
        {
        }

        /// <summary>
        /// Unlike the other services, this one never checks the status code. An error body goes
        /// straight to the list deserializer, so a failed call can throw or return data that does
        /// not match.
        /// </summary>
        public async Task<List<CertificateStateModel>> GetCertificatesState(string accessToken)
        {
            HttpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

            var res = await HttpClient.GetAsync($"api/{Controller}/Get/");
            return await res.Content.ReadAsAsync<List<CertificateStateModel>>();
        }
    }
}
