/*
 * Passes info, warning and error messages unchanged to the wrapped logger and drops debug
 * messages, so wrapping any logger in it removes the debug level.
 */
namespace Diomedes.Shared.Logging;

public class RemoveDebugLogsLogger : IDiomedesLogger
{
    private readonly IDiomedesLogger _passthrough;

    public RemoveDebugLogsLogger(IDiomedesLogger passthrough)
    {
        _passthrough = passthrough;
    }

    public void LogDebug(object message)
    {
        // bye debug logs no one will ever see you :(
    }
    public void LogInfo(object message)
    {
        _passthrough.LogInfo(message);
    }
    public void LogWarn(object message)
    {
        _passthrough.LogWarn(message);
    }

    public void LogError(object message)
    {
        _passthrough.LogError(message);
    }
}
