/*
 * Sends a receipt to the MessageSender controller for e-mail delivery, posting it as JSON with the
 * caller's bearer token.
 */
using System.Text;

using Newtonsoft.Json;

using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using System.Net.Http.Headers;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class MessageSenderHttpService : BaseHttpService
    {
        private readonly ILogger<MessageSenderHttpService> _logger;

        public MessageSenderHttpService(IHttpClientFactory httpClient,
                              ILogger<MessageSenderHttpService> logger,
                              IErrorMessageHandlingService errorMessageHandling) : base(httpClient, errorMessageHandling, "MessageSender")
        {
            _logger = logger;
        }

        public async Task<bool> SendReceiptByEmail(ReceiptSendModel receipt, TokenModel token)
        {
            var content = JsonConvert.SerializeObject(receipt);
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            // The token is set on the client's default headers rather than on this request, so it
            // stays on later requests made through the same client.
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);

            var response = await HttpClient.PostAsync($"api/{Controller}/SendReceiptByEmail/", httpContent);

            // Success returns true. Any other status goes to HandleErrorMessages and the method
            // returns false.
            if (response.IsSuccessStatusCode)
                return response.IsSuccessStatusCode;

            HandleErrorMessages(response);
            return false;
        }
    }
}
