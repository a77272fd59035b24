/*
 * Holds what the HTTP services share: a client named "client" from the factory, the controller
 * segment used in request URLs, and the error sink. The three HandleErrorMessages overloads form a
 * chain. The response overload reads the body as a key-to-messages dictionary and passes it to the
 * dictionary overload. If that read throws, it falls back to the raw body text through the string
 * overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.WebUI.Util;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices;

public abstract class BaseHttpService
{
    protected readonly IErrorMessageHandlingService ErrorMessageHandling;

    protected readonly HttpClient HttpClient;
    protected readonly string Controller;

    protected BaseHttpService(IHttpClientFactory httpClient,
        IErrorMessageHandlingService errorMessageHandling, string controller)
    {
        HttpClient = httpClient.CreateClient("client");
        ErrorMessageHandling = errorMessageHandling;
        Controller = controller;
    }

    protected virtual void HandleErrorMessages(Dictionary<string, List<string>> messages)
    {
        // For an UnknownError body, the first message of the dictionary's first entry is shown.
        // For any other body, the first key itself is shown.
        if (messages.ContainsKey("UnknownError"))
        {
            var errors = messages.FirstOrDefault().Value;
            ErrorMessageHandling.Invoke(errors.FirstOrDefault());
        }
        else
        {
            ErrorMessageHandling.Invoke(messages.Keys.FirstOrDefault());
        }
    }

    protected virtual void HandleErrorMessages(string message)
    {
        try
        {
            ErrorMessageHandling.Invoke(message);
        }
        catch (Exception ex)
        {
            ErrorMessageHandling.Invoke(ex.Message);
        }
    }

    protected virtual async void HandleErrorMessages(HttpResponseMessage response)
    {
        try
        {
            // A 401 response produces no message at all.
            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                var messages = await response.Content.ReadAsAsync<Dictionary<string, List<string>>>();
                HandleErrorMessages(messages);
            }
        }
        catch (Exception ex)
        {
            var messages = await response.Content.ReadAsStringAsync();
            HandleErrorMessages(messages);
        }
    }
}
