/*
 * Writes log lines to the console tagged with their level. Debug lines are dark gray, warnings
 * yellow, errors red, and info lines use the current color. Each colored method saves the current
 * foreground color and restores it after writing, so later output keeps whatever color was set
 * before.
 */
namespace Diomedes.Shared.Logging
{
    public class ConsoleLogger : IDiomedesLogger
    {
        public void LogDebug(object message)
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.WriteLine($"[DEBUG] {message}");
            Console.ForegroundColor = color;
        }

        public void LogInfo(object message)
        {
            Console.WriteLine($"[INFO] {message}");
        }

        public void LogWarn(object message)
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine($"[WARN] {message}");
            Console.ForegroundColor = color;
        }

        public void LogError(object message)
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine($"[ERROR] {message}");
            Console.ForegroundColor = color;
        }
    }
}
