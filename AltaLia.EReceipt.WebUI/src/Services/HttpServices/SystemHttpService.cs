/*
 * Calls the server's System API for licensing, the hardware id and a move of data from SQLite to
 * MS SQL. Queries use GET and uploads and commands use POST, on paths built as
 * api/{Controller}/... with "System" given to the base class as the controller. No call in this
 * class sets an Authorization header. A licence is uploaded as multipart form data built by
 * reflection over the model's public properties, and failed licence and hardware-id calls pass the
 * whole response to the base error handler.
 */
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.SharedModels.LicenseRequestModels.Enums;
using AltaLia.EReceipt.SharedModels.System;
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.WebUI.Services.HttpServices;

public class SystemHttpService : BaseHttpService
{
    private readonly ILogger<SystemHttpService> _logger;

    public SystemHttpService(IHttpClientFactory httpClient,
        ILogger<SystemHttpService> logger,
        IErrorMessageHandlingService errorMessageHandling) : base(httpClient,
            errorMessageHandling,
            "System")
    {
        _logger = logger;

    }
    public async Task<LicenceStatusModel> GetLicenseStatus(Guid companyId)
    {
        var response = await HttpClient.GetAsync($"api/{Controller}/LicenseStatus/{companyId}/");
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadAsAsync<LicenceStatusModel>();
        else
        {
            HandleErrorMessages(response);
            return null;
        }
    }

    public async Task<bool> UploadLicense(LicenseForm license)
    {
        var httpContent = ConvertToMultipartFormDataContent(license);

        var response = await HttpClient.PostAsync($"api/{Controller}/UploadLicense/",
            httpContent);

        // Both branches return the status flag, so the result is true only for a 2xx reply; the
        // error handler runs before false is returned.
        if (response.IsSuccessStatusCode)
            return response.IsSuccessStatusCode;
        else
        {
            HandleErrorMessages(response);
            return response.IsSuccessStatusCode;
        }

    }

    /// <summary>
    /// On failure the enum value 0 is returned, so callers cannot tell it apart from a server reply
    /// of that same value.
    /// </summary>
    public async Task<LicenseStatusType> UpdateLicense(Guid id)
    {
        var response = await HttpClient.GetAsync($"api/{Controller}/UpdateLicenseStatus/{id}/");

        if (response.IsSuccessStatusCode)
            return await response.Content.ReadAsAsync<LicenseStatusType>();
        HandleErrorMessages(response);
        return default(LicenseStatusType);
    }


    public async Task<string?> GetHardwareId()
    {
        var response = await HttpClient.GetAsync($"api/{Controller}/HardwareId/");

        if (response.IsSuccessStatusCode)
            return await response.Content.ReadAsAsync<string>();
        HandleErrorMessages(response);
        return null;
    }

    /// <summary>
    /// Each public instance property becomes one form part named after it. A byte[] is sent as a
    /// file part whose file name is also the property name, with null sent as an empty file. Any
    /// other value is sent as its ToString text, with null becoming an empty string. For example, a
    /// model with Name = "a" and Data = null yields a text part Name=a and an empty file part Data.
    /// </summary>
    private MultipartFormDataContent ConvertToMultipartFormDataContent(object model)
    {
        var mFormDataContent = new MultipartFormDataContent();
        var properties = model.GetType().GetProperties();

        foreach (var property in properties)
        {
            if (property.PropertyType == typeof(byte[]))
            {
                var byteContent = new ByteArrayContent((byte[])(property.GetValue(model) ?? Array.Empty<byte>()));
                mFormDataContent.Add(byteContent, property.Name, property.Name);
            }
            else
                mFormDataContent.Add(new StringContent(property.GetValue(model)?.ToString() ?? string.Empty), property.Name);
        }
        return mFormDataContent;
    }

    internal async Task MoveFromSqLiteToMsSql()
    {
        // The response is not inspected, so a refused move goes unnoticed; only an exception
        // thrown by the send reaches the caller.
        await HttpClient.PostAsync($"api/{Controller}/MoveFromSqLiteToMsSql/", null);
    }

    internal async Task<bool> IsNeedMoveFromSqLiteToMsSql()
    {
        var response = await HttpClient.GetAsync($"api/{Controller}/IsNeedMoveFromSqLiteToMsSql");

        // A failed check reads as false, which a caller cannot tell apart from "no move needed".
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadAsAsync<bool>();
        else
            return false;
    }
}
