/*
 * Logging contract that takes either a message with its level or an exception.
 */
using Microsoft.Extensions.Logging;

namespace AltaLia.Prro.Core.Services;

public interface ILoggerService
{
    void Log(string message, LogLevel level);
    void Log(Exception exception);
}
