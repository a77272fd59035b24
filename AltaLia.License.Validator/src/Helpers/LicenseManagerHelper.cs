/*
 * Sends license server requests over HTTP and turns the replies into strings or JSON-deserialized
 * models. Each public endpoint method builds a LicenseHttpCommand and passes it to Invoke, which
 * goes through InternalInvoke. InternalInvoke sends a request with a body (Post, Put) when Content
 * is set and a bodiless one (Get, Delete) otherwise. It throws LicenseManagerExceptions on a
 * missing response or a non-success status. ServerUrl and IssueType are shared static settings.
 * Every request builds a fresh HttpClient from the ServerUrl current at that moment, so
 * InitializeLicenseManager or SetServerUrl takes effect on the next request.
 */
using AltaLia.License.SharedModels;
using AltaLia.License.Validator.Enums;
using AltaLia.License.Validator.Exceptions;
using AltaLia.License.Validator.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace AltaLia.License.Validator.Helpers
{
    public static class LicenseManagerHelper
    {
        /// <summary>
        /// Read at request time by CreateLicenseHttpClient, so it must hold an absolute URI when a
        /// request is made.
        /// </summary>
        public static string ServerUrl { get; private set; } = "http://lm-api.example/";
        public static LicenseIssueType IssueType { get; private set; } = LicenseIssueType.HardwareId;

        public static void InitializeLicenseManager(string serverUrl, LicenseIssueType issueType)
        {
            ServerUrl = serverUrl;
            IssueType = issueType;
        }

        public static void SetServerUrl(string serverUrl)
        {
            ServerUrl = serverUrl;
        }

        public static void SetLicenseIdentifierType(LicenseIssueType issueType)
        {
            IssueType = issueType;
        }

        /// <summary>
        /// Deserializes the response body with Newtonsoft.Json; a body consisting of the JSON
        /// literal null yields null rather than an exception.
        /// </summary>
        public static async Task<T> Invoke<T>(this LicenseHttpCommand command)
            where T : class
        {
            var response = await InternalInvoke(command);

            return JsonConvert.DeserializeObject<T>(response);
        }

        /// <summary>
        /// Returns the response body unparsed, for endpoints whose reply is not mapped to a model.
        /// </summary>
        public static async Task<string> Invoke(this LicenseHttpCommand command)
        {
            var result = await InternalInvoke(command);

            return result;
        }

        public static async Task<LicenseResponseModel> CreateCompany(CreateCompanyModel company)
        {
            var result = await Invoke<LicenseResponseModel>(new LicenseHttpCommand
            {
                RequestType = HttpRequestType.Post,
                Uri = "CreateCompany",
                Content = company,
            });

            return result;
        }

        public static async Task<string> CreateOrUpdateClient(CreateClientModel client)
        {
            var result = await Invoke(new LicenseHttpCommand
            {
                RequestType = HttpRequestType.Post,
                Uri = "CreateOrUpdateClient",
                Content = client,
            });

            return result;
        }

        public static async Task<LicenseResponseModel> CreateOrUpdateClientAndGetLicense(CreateClientModel client)
        {
            var result = await Invoke<LicenseResponseModel>(new LicenseHttpCommand
            {
                RequestType = HttpRequestType.Post,
                Uri = "CreateClientAndGetLicense",
                Content = client,
            });

            return result;
        }

        public static async Task<LicenseResponseModel> CreateLicenseInvoice(LicenseInvoiceModel invoice)
        {
            var result = await Invoke<LicenseResponseModel>(new LicenseHttpCommand
            {
                RequestType = HttpRequestType.Post,
                Uri = "CreateLicenseInvoice",
                Content = invoice,
            });

            return result;
        }

        public static async Task<LicenseResponseModel> ChangeCheckoutStatus(ChangeCheckoutStatusModel checkout)
        {
            var result = await Invoke<LicenseResponseModel>(new LicenseHttpCommand
            {
                RequestType = HttpRequestType.Post,
                Uri = "ChangeCheckoutStatus",
                Content = checkout,
            });

            return result;
        }

        /// <summary>
        /// The issue type goes into the path as its integer value: an issue type whose value is 1,
        /// with issue value abc, gives GetLicense/1/abc after the api and controller prefix.
        /// </summary>
        public static async Task<LicenseResponseModel> GetLicense(LicenseIssueType issueType, string licenseIssueValue)
        {
            var result = await Invoke<LicenseResponseModel>(new LicenseHttpCommand
            {
                RequestType = HttpRequestType.Get,
                Uri = $"GetLicense/{(int)issueType}/{licenseIssueValue}",
            });

            return result;
        }

        /// <summary>
        /// A null deserialization result is replaced with an empty list, so callers such as
        /// SessionHelper.Init can read Count without a null check.
        /// </summary>
        public static async Task<List<long>> GetActiveCheckoutsBySessionId(string sessionId)
        {
            var result = await Invoke<List<long>>(new LicenseHttpCommand
            {
                RequestType = HttpRequestType.Get,
                Uri = $"GetActiveCheckoutsBySessionId/{sessionId}",
            }) ?? new List<long>();

            return result;
        }

        /// <summary>
        /// Creates a new client for each request, with a 60-second timeout; the Uri constructor
        /// throws if ServerUrl is not an absolute URI.
        /// </summary>
        private static HttpClient CreateLicenseHttpClient()
        {
            var client = new HttpClient
            {
                BaseAddress = new Uri(ServerUrl),
                Timeout = TimeSpan.FromSeconds(60),
            };

            return client;
        }

        private static async Task<string> InternalInvoke(LicenseHttpCommand command)
        {
            // Content decides the request shape: non-null content goes to ContentRequest, which
            // allows only Post or Put, and null content goes to NoContentRequest, which allows
            // only Get or Delete. Any other pairing throws LicenseManagerExceptions.
            var response = command.Content != null
                ? await ContentRequest(command)
                : await NoContentRequest(command);

            if (response?.Content == null)
            {
                throw new LicenseManagerExceptions($"Response from '{ServerUrl}/{command.Uri}' is null");
            }

            // On a non-success status, the server's body text becomes the exception message, so
            // the server's error details reach the caller.
            if (!response.IsSuccessStatusCode)
            {
                throw new LicenseManagerExceptions($"{response.Content.ReadAsStringAsync().Result}");
            }

            return await response.Content.ReadAsStringAsync();
        }

        private static Task<HttpResponseMessage> ContentRequest(LicenseHttpCommand command)
        {
            if (command.Content == null)
            {
                throw new LicenseManagerExceptions("Content is null");
            }

            // The body is the Newtonsoft.Json serialization of Content, sent as UTF-8
            // application/json.
            var content = new StringContent(JsonConvert.SerializeObject(command.Content), Encoding.UTF8, "application/json");
            var client = CreateLicenseHttpClient();
            // The leading slash makes this path relative to the host root of BaseAddress, so any
            // path inside ServerUrl is replaced: a ServerUrl ending in /app/ still sends to
            // /api/{Controller}/{Uri} on the same host.
            var uri = $"/api/{command.Controller}/{command.Uri}";

            // Throws at once for Get or Delete with content, before any request is sent.
            Task<HttpResponseMessage> response = command.RequestType switch
            {
                HttpRequestType.Post => client.PostAsync(uri, content),
                HttpRequestType.Put => client.PutAsync(uri, content),
                _ => throw new LicenseManagerExceptions("HttpMethod is not supported")
            };

            return response;
        }

        private static Task<HttpResponseMessage> NoContentRequest(LicenseHttpCommand command)
        {
            var client = CreateLicenseHttpClient();
            var uri = $"/api/{command.Controller}/{command.Uri}";

            var response = command.RequestType switch
            {
                HttpRequestType.Get => client.GetAsync(uri),
                HttpRequestType.Delete => client.DeleteAsync(uri),
                _ => throw new LicenseManagerExceptions("HttpMethod is not supported")
            };

            return response;
        }
    }
}
