/*
 * Hooks both Debug.Log overloads through MonoMod once Init is called. A message is dropped while
 * StartOfRound exists during a current match whose main settings disallow vanilla logging. In
 * every other case it is passed to the original method with its arguments unchanged.
 */
using System;
using HarmonyLib;
using MonoMod.Cil;
using UnityEngine;

namespace Diomedes.Client.Patch;

internal static class UnityDebugPatch
{
    internal static void Init()
    {
        On.UnityEngine.Debug.Log_object += RemoveInGameLogs;
        On.UnityEngine.Debug.Log_object_Object += RemoveInGameLogs;
        
    }

    private static void RemoveInGameLogs(On.UnityEngine.Debug.orig_Log_object_Object orig, object message, UnityEngine.Object context)
    {
        // All three conditions must hold to suppress the message, so outside a round or without a
        // match, logging behaves as usual.
        if(StartOfRound.Instance != null && DiomedesPlugin.CurrentMatch is not null && !DiomedesPlugin.CurrentMatch.GameMode.MainSettings.AllowVanillaLogging)
            return;
        orig(message, context);
    }

    private static void RemoveInGameLogs(On.UnityEngine.Debug.orig_Log_object orig, object message)
    {
        if(StartOfRound.Instance != null && DiomedesPlugin.CurrentMatch is not null && !DiomedesPlugin.CurrentMatch.GameMode.MainSettings.AllowVanillaLogging)
            return;
        orig(message);
    }
}
