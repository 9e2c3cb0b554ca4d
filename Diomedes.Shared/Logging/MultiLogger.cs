/*
 * Forwards each log call to every wrapped logger in the order given to the constructor. The array
 * is kept as passed, so an empty list turns every call into a no-op. An exception from one logger
 * stops the remaining loggers from receiving that message.
 */
namespace Diomedes.Shared.Logging
{
    public class MultiLogger : IDiomedesLogger
    {
        private readonly IDiomedesLogger[] _loggers;

        public MultiLogger(params IDiomedesLogger[] loggers)
        {
            _loggers = loggers;
        }

        public void LogDebug(object message)
        {
            foreach (var logger in _loggers)
                logger.LogDebug(message);
        }

        public void LogInfo(object message)
        {
            foreach (var logger in _loggers)
                logger.LogInfo(message);
        }

        public void LogWarn(object message)
        {
            foreach (var logger in _loggers)
                logger.LogWarn(message);
        }

        public void LogError(object message)
        {
            foreach (var logger in _loggers)
                logger.LogError(message);
        }
    }
}
