/*
 * Posts job and task progress as JSON to the callback URL from configuration, using the HttpClient
 * built by HttpServiceBase. Both overloads run the same steps and differ only in the model they
 * serialize. A timeout comes back as a 408 response and any other error as a 404 response, so
 * callers get a response object instead of an exception.
 */
using Microsoft.Extensions.Configuration;
using Renrevel.ServiceUpdater.Entities;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Text;
using System.Threading.Tasks;

namespace Renrevel.ServiceUpdater.Services.HttpCallbackServices
{
    public class HttpCallbackService : HttpServiceBase
    {
        public HttpCallbackService(IConfiguration configuration) : base(configuration) { }
        public async Task<HttpResponseMessage> SendProgressStatus(JobProgressModel model)
        {
            try
            {
                // The URL is read again on each call; being absolute, it is used as the full
                // target, overriding BaseAddress. With no URL configured _client is null, and the
                // resulting NullReferenceException ends in the general catch as a 404.
                var url = _configuration.GetValue<string>("CallbackSettings:Url");

                // Clearing drops every default header, including the JSON Accept set in the base
                // constructor and any bearer token from AddAuthorization, before any type is
                // accepted. These headers belong to the shared client, so they apply to every
                // later request.
                _client.DefaultRequestHeaders.Clear();
                _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));

                var dataForSend = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, MediaTypeNames.Application.Json);
                Log.Information($"dataForSend = {dataForSend}");

                var response = await _client.PostAsync(url, dataForSend);
                Log.Information($"Response StatusCode = {response?.StatusCode}");

                return response;
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its own timeout as TaskCanceledException, which is mapped
                // here to 408.
                return new HttpResponseMessage(HttpStatusCode.RequestTimeout);
            }
            catch (Exception e)
            {
                Log.Error<Exception>($"{e.Message}", e);
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }
        }
        public async Task<HttpResponseMessage> SendProgressStatus(TaskProgressModel model)
        {
            try
            {
                // Same steps as the JobProgressModel overload.
                var url = _configuration.GetValue<string>("CallbackSettings:Url");

                _client.DefaultRequestHeaders.Clear();
                _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                
                var dataForSend = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, MediaTypeNames.Application.Json);
                Log.Information($"dataForSend = {dataForSend}");

                var response = await _client.PostAsync(url, dataForSend);
                Log.Information($"Response StatusCode = {response?.StatusCode}");

                return response;
            }
            catch (TaskCanceledException)
            {
                return new HttpResponseMessage(HttpStatusCode.RequestTimeout);
            }
            catch (Exception e)
            {
                Log.Error<Exception>($"{e.Message}", e);
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }
        }
    }
}
