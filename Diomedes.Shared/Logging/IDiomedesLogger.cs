/*
 * Logs messages at four levels, from debug to error.
 */
namespace Diomedes.Shared.Logging;

public interface IDiomedesLogger
{
    void LogDebug(object message);
    void LogInfo(object message);
    void LogWarn(object message);
    void LogError(object message);
}
