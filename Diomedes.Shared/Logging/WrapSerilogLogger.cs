/*
 * Adapts a Serilog ILogger to IDiomedesLogger by mapping each level to Serilog's matching level.
 * The message's ToString result is passed as the message template, so any braces in it are parsed
 * as Serilog placeholders.
 */
using Serilog;

namespace Diomedes.Shared.Logging;

public class WrapSerilogLogger : IDiomedesLogger
{
    private readonly ILogger _logger;

    public WrapSerilogLogger(ILogger logger)
    {
        _logger = logger;
    }

    public void LogDebug(object message) => _logger.Debug(message.ToString()!);
    public void LogInfo(object message) => _logger.Information(message.ToString()!);
    public void LogWarn(object message) => _logger.Warning(message.ToString()!);
    public void LogError(object message) => _logger.Error(message.ToString()!);
}
