/*
 * Reports whether the BepInEx chainloader has loaded a plugin with this GUID.
 */
using BepInEx.Bootstrap;

namespace Diomedes.Client.Compatibility;

internal static class MoreCompanyCompatibility
{
    public static bool Enabled => Chainloader.PluginInfos.ContainsKey("me.swipez.melonloader.morecompany");
}
