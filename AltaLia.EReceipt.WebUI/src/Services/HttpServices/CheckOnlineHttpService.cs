/*
 * Tells the UI whether the fiscal server is unreachable by posting a ServerState command to its
 * command endpoint. Any non-success status or thrown exception counts as offline, and the server
 * address is the FiscalServerUrl configuration value read once in the constructor.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices
{
    public class ServerStateCommand
    {
        public string Command { get; set; }
        public ServerStateCommand(string command) => Command = command;
    }

    public class CheckOnlineHttpService
    {
        private readonly HttpClient _httpClient;
        private readonly string _fiscalServerUrl;
        public CheckOnlineHttpService(IHttpClientFactory httpClient, IConfiguration configuration)
        {
            _httpClient = httpClient.CreateClient("client");
            _fiscalServerUrl = configuration["FiscalServerUrl"];
        }

        /// <summary>
        /// True means offline; false means the server answered with a 2xx status.
        /// </summary>
        public async Task<bool> IsOffline()
        {
            var t = Post();

            return await t;
        }

        private async Task<bool> Post()
        {
            var command = new ServerStateCommand("ServerState");
            var jsonData = JsonSerializer.Serialize(command);
            var content = new StringContent(jsonData);
            // The body is the JSON {"Command":"ServerState"}, but it is labelled
            // application/octet-stream.
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            try
            {
                var res = await _httpClient.PostAsync(new Uri(new Uri(_fiscalServerUrl), "fs/cmd?randomseed=123123123"), content);

                if (!res.IsSuccessStatusCode)
                    return true;
            }
            catch
            {
                return true;
            }

            return false;
        }
    }
}
