/*
 * Wraps the rest of the request pipeline, and when a downstream step throws, it logs the exception
 * and writes a JSON error body instead. Each known exception type is routed to a handler that
 * picks a key and a message. The handler places them in a fresh model-state dictionary, and
 * HandleExceptionAsync serializes it in the shape of an MVC bad-request response. Some messages
 * come from the static key-to-text table, while others are taken straight from the exception or
 * its properties.
 */
using AltaLia.EReceipt.Exceptions;
using AltaLia.EReceipt.Models.Exceptions;
using AltaLia.Prro.Documents.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Threading.Tasks;
using AltaLia.Prro.Core.Exceptions;
using AltaLia.Prro.Core.Services;
using AltaLia.Prro.Documents.Enums;

namespace AltaLia.EReceipt.WebApi.Middleware;

public class CustomExceptionHandlerMiddleware
{
    /// <summary>
    /// The next middleware; it is awaited inside the try block so that any exception it throws
    /// reaches the handlers below.
    /// </summary>
    private readonly RequestDelegate _next;
    private readonly ILoggerService _loggerService;

    public CustomExceptionHandlerMiddleware(RequestDelegate next, ILoggerService loggerService, IConfiguration configuration)
    {
        _next = next;
        _loggerService = loggerService;
    }

    /// <summary>
    /// Catch clauses are tried in order, so an exception matching more than one listed type is
    /// handled by the first match. Any exception not listed reaches the last clause and is reported
    /// as an unknown error carrying its own message. Each clause logs before it writes the
    /// response.
    /// </summary>
    public async Task Invoke(HttpContext context)
    {
        try
        {
            await _next(context);
        }
        catch (PrroServerException ex)
        {
            _loggerService.Log(ex);
            await HandlePrroServerExceptionAsync(context, ex);
        }
        catch (ValidateReceiptException ex)
        {
            _loggerService.Log(ex);
            await HandleValidateReceiptException(context, ex);
        }
        catch (HttpResponseException ex)
        {
            _loggerService.Log(ex);
            await HandleValidateHttpResponseException(context, ex);
        }
        catch (ValidateEmailSettingsException ex)
        {
            _loggerService.Log(ex);
            await HandleValidateEmailCredentialsException(context, ex);
        }
        catch (RestoreDataException ex)
        {
            _loggerService.Log(ex);
            await HandleValidateRestoreDataException(context, ex);
        }
        catch (ShiftStateException ex)
        {
            _loggerService.Log(ex);
            await HandleShiftExceptions(context, ex);
        }
        catch (PeriodicReportException ex)
        {
            _loggerService.Log(ex);
            await HandlePeriodicReportExceptions(context, ex);
        }
        catch (Exception ex)
        {
            _loggerService.Log(ex);
            await UnknownError(context, ex.Message);
        }
    }
    
    private async Task HandlePeriodicReportExceptions(HttpContext context, PeriodicReportException ex)
    {
        // Only a message containing this English phrase gets the fixed table text; any other
        // periodic-report failure keeps its own message under a separate key.
        if (ex.Message.Contains("Data for creating periodic report was not found"))
            await HandleExceptionAsync(context, CreateApiKeyException("PeriodicReportDataNotFound"));
        else
            await HandleExceptionAsync(context, CreateApiKeyException("PeriodicReportError", ex.Message));
    }

    /// <summary>
    /// Chooses the response by the server's error code. Cryptography and document-validation codes
    /// are split further by their message text, and codes not listed fall through to UnknownError.
    /// </summary>
    private Task HandlePrroServerExceptionAsync(HttpContext context, PrroServerException exception)
        => exception.ErrorCode switch
        {
            ErrorCode.CryptographyError => HandleCryptographyError(context, exception.Message),
            ErrorCode.DocumentValidation => HandleDocumentValidationError(context, exception.Message),
            ErrorCode.TransactionsRegistrarAbsent => HandleExceptionAsync(context,
                CreateApiKeyException("TransactionsRegistrarAbsent", exception.Message)),
            ErrorCode.OperatorAccessToTransactionsRegistrarNotGranted => HandleExceptionAsync(context,
                CreateApiKeyException("OperatorAccessToTransactionsRegistrarNotGranted", exception.Message)),
            ErrorCode.ShiftAlreadyOpened => HandleExceptionAsync(context,
                CreateApiKeyException("ShiftAlreadyOpened", exception.Message)),
            ErrorCode.ShiftNotOpened => HandleExceptionAsync(context,
                CreateApiKeyException("ShiftNotOpened", exception.Message)),
            _ => UnknownError(context, exception.Message)
        };

    private Task HandleShiftExceptions(HttpContext context, ShiftStateException ex) =>
        HandleExceptionAsync(context, CreateApiKeyException("Shift", ex.Message));

    /// <summary>
    /// Only a message containing this fixed phrase is reported as IncorrectTime, and the table text
    /// replaces the server's wording; other validation messages become unknown errors.
    /// </summary>
    private Task HandleDocumentValidationError(HttpContext context, string message)
        => message switch
        {
            _ when message.Contains("що не відповідає поточному часу фіскального сервера") =>
                HandleExceptionAsync(context, CreateApiKeyException("IncorrectTime")),
            _ => UnknownError(context, message)
        };

    /// <summary>
    /// Builds the text as a space, the message, a period and the fixed retry phrase. For example,
    /// "Timeout" gives " Timeout." followed by the phrase, while a null, empty or whitespace
    /// message gives only "." before it.
    /// </summary>
    private Task UnknownError(HttpContext context, string message)
        => HandleExceptionAsync(context,
            CreateApiKeyException("UnknownError",
                $"{(string.IsNullOrWhiteSpace(message) ? "" : $" {message}")}. Cпробуйте знову."));

    /// <summary>
    /// Follows the same pattern as document validation: a message containing this fixed phrase maps
    /// to ACSKNotResponsed with the table text, and anything else becomes an unknown error.
    /// </summary>
    private Task HandleCryptographyError(HttpContext context, string message)
        => message switch
        {
            _ when message.Contains("Помилка перевірки стану сертифіката підписувача на сервері") =>
                HandleExceptionAsync(context, CreateApiKeyException("ACSKNotResponsed")),
            _ => UnknownError(context, message)
        };

    /// <summary>
    /// Create details about error
    /// </summary>
    private ModelStateDictionary CreateApiKeyException(string key, string message)
    {
        // Starts a fresh dictionary for each call, so every response carries exactly one entry.
        var modelState = new ModelStateDictionary();
        modelState.AddModelError(key, message);

        return modelState;
    }

    private ModelStateDictionary CreateApiKeyException(string key)
    {
        var modelState = new ModelStateDictionary();
        // Looks the message up in the static table by key, and a key missing from the table yields
        // null. Every caller of this overload shown here passes a key that is present.
        modelState.AddModelError(key, keyValuePairs.GetValueOrDefault(key));
        return modelState;
    }

    private Task HandleExceptionAsync(HttpContext context, ModelStateDictionary modelState)
    {
        context.Response.ContentType = "application/json";
        // Raises the status to 400 only while it is still the default 200, so a non-200 status
        // already set downstream is kept.
        if (context.Response.StatusCode == StatusCodes.Status200OK)
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
        // BadRequestObjectResult wraps the model state in a SerializableError, so the body maps
        // each key to an array of messages, e.g. {"Shift":["..."]}.
        var result = JsonConvert.SerializeObject(new BadRequestObjectResult(modelState).Value);
        return context.Response.WriteAsync(result);
    }

    private Task HandleValidateReceiptException(HttpContext context, ValidateReceiptException ex)
    {
        var modelState = new ModelStateDictionary();
        // The key comes from GetTypeName on the exception, and the error text is its message.
        modelState.AddModelError(ex.GetTypeName(), ex.Message);

        return HandleExceptionAsync(context, modelState);
    }

    private Task HandleValidateHttpResponseException(HttpContext context, HttpResponseException ex)
    {
        var modelState = new ModelStateDictionary();
        // The exception message serves as both the key and the error text.
        modelState.AddModelError(ex.Message, ex.Message);
        return HandleExceptionAsync(context, modelState);
    }

    private Task HandleValidateEmailCredentialsException(HttpContext context, ValidateEmailSettingsException ex)
    {
        var modelState = new ModelStateDictionary();
        // The exception message becomes the key and Reason becomes the error text.
        modelState.AddModelError(ex.Message, ex.Reason);
        return HandleExceptionAsync(context, modelState);
    }

    private Task HandleValidateRestoreDataException(HttpContext context, RestoreDataException ex)
    {
        var modelState = new ModelStateDictionary();
        modelState.AddModelError("RestoreData", ex.Message);
        return HandleExceptionAsync(context, modelState);
    }

    /// <summary>
    /// A static table shared by every instance that maps response keys to fixed user-facing texts;
    /// it is read only through the single-argument CreateApiKeyException.
    /// </summary>
    private static Dictionary<string, string> keyValuePairs = new()
    {
        { "IncorrectTime" , "Для продовження роботи на ПРРО потрібно снхронізувати час" },
        { "ShiftNotOpened" , "Зміну не відкрито" },
        { "OperatorAccessToTransactionsRegistrarNotGranted" , "Відсутній доступ до ПРРО для користувача" },
        { "TransactionsRegistrarAbsent" , "ПРРО не зареєстрований" },
        { "UnknownError" , "Невідома помилка" },
        { "ACSKNotResponsed" , "АЦСК не відповідає спробуйте ще раз або перейдіть в ручний офлайн режим" },
        { "InvalidEmailStoreSettings", "Некоректні дані відправника" },
        { "PeriodicReportDataNotFound", "Даних для формування періодичного звіту не знайдено" }
    };
}
