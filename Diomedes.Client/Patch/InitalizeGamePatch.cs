/*
 * Delays the original startup coroutine by yielding the network manager's wait routine first.
 */
using System.Collections;
using MonoMod.Cil;

namespace Diomedes.Client.Patch;

internal static class InitalizeGamePatch
{
    internal static void Init()
    {
        On.InitializeGame.SendToNextScene += WaitForNetwork;
    }

    private static IEnumerator WaitForNetwork(On.InitializeGame.orig_SendToNextScene orig, global::InitializeGame self)
    {
        return orig(self).PrependItem(DiomedesPlugin.NetworkManager.WaitForNetwork());
    }

    /// <summary>
    /// Yields item, then every element of source in order.
    /// </summary>
    public static IEnumerator PrependItem(this IEnumerator source, object item)
    {
        yield return item;
        while(source.MoveNext())
            yield return source.Current;
    }
}
