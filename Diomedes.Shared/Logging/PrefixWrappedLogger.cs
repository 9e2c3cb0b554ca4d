/*
 * Adds "[prefix] " in front of each message and forwards it at the same level, so prefix "Net" and
 * message "up" give "[Net] up". When wrappers are nested, the inner one adds its prefix last, so A
 * wrapping B prints "[B] [A] up".
 */
namespace Diomedes.Shared.Logging
{
    public class PrefixWrappedLogger : IDiomedesLogger
    {
        private readonly string _prefix;
        private readonly IDiomedesLogger _passthrough;

        public PrefixWrappedLogger(string prefix, IDiomedesLogger passthrough)
        {
            _prefix = prefix;
            _passthrough = passthrough;
        }

        public void LogDebug(object message) => _passthrough.LogDebug($"[{_prefix}] {message}");
        public void LogInfo(object message) => _passthrough.LogInfo($"[{_prefix}] {message}");
        public void LogWarn(object message) => _passthrough.LogWarn($"[{_prefix}] {message}");
        public void LogError(object message) => _passthrough.LogError($"[{_prefix}] {message}");
    }
}
