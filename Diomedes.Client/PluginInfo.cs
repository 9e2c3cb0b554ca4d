/*
 * Holds the plugin's version as a compile-time constant.
 */
namespace Diomedes.Client;

public static class PluginInfo
{
    public const string PluginVersion = "0.9.1";
}
