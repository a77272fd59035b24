using AltaLia.Prro.Core.Services;

namespace AltaLia.EReceipt.WebApi.Classes;

/// <summary>
/// Passes the product's log calls on to the host's logging (Serilog, files under Logs/first_instance).
/// </summary>
public class LoggerService : ILoggerService
{
    private readonly ILogger<LoggerService> _logger;

    public LoggerService(ILogger<LoggerService> logger)
    {
        _logger = logger;
    }

    public void Log(string message, LogLevel level) => _logger.Log(level, message);

    public void Log(Exception exception) => _logger.LogError(exception, exception.Message);
}
