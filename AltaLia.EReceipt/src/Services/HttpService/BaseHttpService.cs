/*
 * Wraps an HttpClient for JSON calls to routes of the form /api/{Controller}/{method}/, with
 * subclasses supplying the controller name. Post serialises the body with Json.NET as UTF-8 JSON.
 * GetAsync and both PostAsync overloads then share one pipeline: a transport exception is logged
 * and becomes a null response, which maps to default or false. A non-success status throws
 * HttpResponseException carrying the response body, so only successful responses are deserialised.
 */
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.Exceptions;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.Services.HttpService
{
    public class BaseHttpService
    {
        protected HttpClient HttpClient { get; set; }
        protected string Controller { get; set; }
        protected ILogger<BaseHttpService> Logger { get; set; }
        public BaseHttpService(HttpClient httpClient, string controller, ILogger<BaseHttpService> logger)
        {
            HttpClient = httpClient;
            Controller = controller;
            Logger = logger;
        }
        protected async Task<TOut> PostAsync<TOut>(string method, object value)
        {
            var result = await Post(method, value);
            // A null result means the request itself threw, so the caller gets default(TOut), e.g.
            // 0 for int or null for a reference type.
            if (result == null) return default;
            await ValidateResponse(result);

            return await result.Content.ReadAsAsync<TOut>();
        }

        protected async Task<bool> PostAsync(string method, object value)
        {
            var result = await Post(method, value);
            if (result == null) return false;
            await ValidateResponse(result);

            // ValidateResponse has already thrown on a failed status, so this is true whenever it
            // is reached; false comes only from a transport failure.
            return result.IsSuccessStatusCode;
        }

        private async Task ValidateResponse(HttpResponseMessage httpResponse)
        {
            if (!httpResponse.IsSuccessStatusCode)
            {
                var messages = await httpResponse.Content.ReadAsStringAsync();
                throw new HttpResponseException(messages);
            }
        }

        protected async Task<TOut> GetAsync<TOut>(string method, string parameter = null)
        {
            // A blank parameter drops the segment entirely, so GetAsync("X") requests
            // /api/{Controller}/X/ and GetAsync("X", "abc") requests /api/{Controller}/X/abc/.
            var result = await HandleHttpException(() => HttpClient.GetAsync($"/api/{Controller}/{method}/{(string.IsNullOrWhiteSpace(parameter) ? "" : parameter + "/")}"));
            if (result == null) return default;
            await ValidateResponse(result);
            return await result.Content.ReadAsAsync<TOut>();
        }

        protected async Task<HttpResponseMessage> Post(string method, object value)
        {
            string json = JsonConvert.SerializeObject(value);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            return await HandleHttpException(() => HttpClient.PostAsync($"/api/{Controller}/{method}/", content));
        }

        /// <summary>
        /// Catches every exception, timeouts and cancellations included, logs only its message and
        /// returns null. Logger may be null, hence the null-conditional call.
        /// </summary>
        protected async Task<HttpResponseMessage> HandleHttpException(Func<Task<HttpResponseMessage>> func)
        {
            try
            {
                return await func();
            }
            catch (Exception ex)
            {
                Logger?.LogError($"[Base http service response {ex.Message}]");
                return null;
            }
        }
    }
}
