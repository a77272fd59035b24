/*
 * Gets a list of certificate state models from the back end with a bearer token, returning the
 * parsed list on a 2xx status, or null after the inherited error handler gets the response.
 */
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

        public async Task<List<CertificateStateModel>> GetCertificatesState(string accessToken)
        {
            // The token goes into the client's default headers, so it stays on later requests from
            // this client until another call replaces it.
            HttpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

            var res = await HttpClient.GetAsync($"api/{Controller}/Get/");
            if (res.IsSuccessStatusCode)
                return await res.Content.ReadAsAsync<List<CertificateStateModel>>();

            HandleErrorMessages(res);
            return null;
        }
    }
}
