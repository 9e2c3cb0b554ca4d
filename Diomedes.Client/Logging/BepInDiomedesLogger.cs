/*
 * Adapts the shared logger interface to a BepInEx ManualLogSource. Each level is forwarded
 * unchanged to the matching method, with warnings going to LogWarning.
 */
using BepInEx.Logging;
using Diomedes.Shared.Logging;

namespace Diomedes.Client.Logging;

public class BepInDiomedesLogger : IDiomedesLogger
{
    private readonly ManualLogSource _logger;

    public BepInDiomedesLogger(ManualLogSource logger)
    {
        _logger = logger;
    }

    public void LogDebug(object message)
    {
        _logger.LogDebug(message);
    }

    public void LogInfo(object message)
    {
        _logger.LogInfo(message);
    }

    public void LogWarn(object message)
    {
        _logger.LogWarning(message);
    }

    public void LogError(object message)
    {
        _logger.LogError(message);
    }
}
