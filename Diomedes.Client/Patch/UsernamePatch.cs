/*
 * Rewrites the IL of the listed game methods so that every read of
 * PlayerControllerB.playerUsername goes through GetPlayerUsername. During a match, that method
 * returns the local user's name or the name of the crew member with the matching Steam ID.
 * Otherwise it returns the game's own value. Init must run to install the rewrites.
 */
using System;
using System.Linq;
using Dawn.Utils;
using Diomedes.Shared.Data.User;
using GameNetcodeStuff;
using HarmonyLib;
using MonoMod.Cil;
using Mono.Cecil.Cil;

namespace Diomedes.Client.Patch;

internal static class UsernamePatch
{
    internal static void Init()
    {
        DiomedesPlugin.Logger.Information("Running transpiler 'DynamicallyReplaceSteamUsername', this transpiler runs on a lot of functions, so this may take a second!");
        IL.HUDManager.AddChatMessage += DynamicallyReplaceSteamUsername;
        IL.HUDManager.AddPlayerChatMessageClientRpc += DynamicallyReplaceSteamUsername;
        IL.StartOfRound.OnPlayerConnectedClientRpc += DynamicallyReplaceSteamUsername;
        IL.QuickMenuManager.KickUserFromServer += DynamicallyReplaceSteamUsername;
        IL.ManualCameraRenderer.Awake += DynamicallyReplaceSteamUsername;
        IL.HUDManager.UpdateBoxesSpectateUI += DynamicallyReplaceSteamUsername;
        IL.HUDManager.SetSpectatingTextToPlayer += DynamicallyReplaceSteamUsername;
        IL.HUDManager.FillEndGameStats += DynamicallyReplaceSteamUsername;
        IL.HUDManager.DisplayNewScrapFound += DynamicallyReplaceSteamUsername;
        IL.HUDManager.AddToErrorLog += DynamicallyReplaceSteamUsername;
        IL.HUDManager.AddTextToChatOnServer += DynamicallyReplaceSteamUsername;
        IL.GameNetcodeStuff.PlayerControllerB.SpawnDeadBody += DynamicallyReplaceSteamUsername;
        IL.GameNetcodeStuff.PlayerControllerB.GetNumberOfDuplicateNamesInLobby += DynamicallyReplaceSteamUsername;
        IL.GameNetcodeStuff.PlayerControllerB.ConnectClientToPlayerObject += DynamicallyReplaceSteamUsername;
        IL.ElevatorAnimationEvents.ElevatorFullyRunning += DynamicallyReplaceSteamUsername;
        IL.CadaverBloomAI.BurstForth += DynamicallyReplaceSteamUsername;
        DiomedesPlugin.Logger.Information("Done 'DynamicallyReplaceSteamUsername' patching!");
    }

    /// <summary>
    /// Walks every instruction, and at each ldfld of playerUsername the evaluation stack changes
    /// from [player] to [player, player], then [player, name], and the delegate call turns it into
    /// [replacement name].
    /// </summary>
    private static void DynamicallyReplaceSteamUsername(ILContext il)
    {
        ILCursor cursor = new(il);
        
        while (cursor.Index < cursor.Instrs.Count)
        {
            if (cursor.Next.MatchLdfld<PlayerControllerB>(nameof(PlayerControllerB.playerUsername)))
            {
                DiomedesPlugin.Logger.Debug("Found PlayerControllerB.playerUsername at index {index} at method {method}", cursor.Index, il.Method.Name);
                // Emit inserts before the ldfld and leaves the cursor on it, so the Dup keeps a
                // copy of the player object for the delegate.
                cursor.Emit(OpCodes.Dup);
                // Steps past the ldfld so the delegate call is inserted after the original name
                // has been loaded.
                cursor.Index++;
                cursor.EmitDelegate<Func<PlayerControllerB, string, string>>(GetPlayerUsername);
            }
            
            // Advances one instruction per pass; after a rewrite the cursor already sits past the
            // inserted call.
            cursor.Index++;
        }
    }
    
    private static string GetPlayerUsername(PlayerControllerB playerControllerB, string originalUsername)
    {
        if(DiomedesPlugin.CurrentMatch is null)
            return originalUsername;
        
        // The local player always gets the name held by the network manager, whatever the crews
        // contain.
        if(playerControllerB.IsLocalPlayer())
            return DiomedesPlugin.NetworkManager.LocalUser.Username;

        // Every user in every crew is searched by Steam ID. The first match wins, and with no
        // match the game's own name is kept.
        UserInfo[] users = DiomedesPlugin.CurrentMatch.Crews.SelectMany(it => it.Value.Users).ToArray();
        UserInfo? userInfo = users.FirstOrDefault(it => it.SteamId == playerControllerB.playerSteamId);
            
        return userInfo is not null ? userInfo.Username : originalUsername;
    }
}
