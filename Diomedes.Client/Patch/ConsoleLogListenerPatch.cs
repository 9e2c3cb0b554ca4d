/*
 * Exposes a parameterless internal static Init method whose body runs no statements.
 */
using Serilog;
using Serilog.Sinks.BepInEx;

namespace Diomedes.Client.Patch;

internal static class ConsoleLogListenerPatch
{
    internal static void Init()
    {
    }
}
