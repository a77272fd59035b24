/*
 * Adds the exception-handling middleware to the request pipeline through an extension method on
 * the application builder.
 */
using Microsoft.AspNetCore.Builder;

namespace AltaLia.EReceipt.WebApi.Middleware;

public static class CustomExceptionHandlerMiddlewareExtentions
{
    public static IApplicationBuilder UseCustomExceptionHandler(this IApplicationBuilder builder) =>
        builder.UseMiddleware<CustomExceptionHandlerMiddleware>();
}
