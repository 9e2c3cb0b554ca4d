/*
 * Adapts game startup, lobby and quit behaviour for a match by hooking methods on
 * GameNetworkManager and Terminal, all registered by Init. At GameNetworkManager start, a
 * coroutine waits until a username is set, then connects to the conductor address. When the lobby
 * becomes joinable, another coroutine waits five seconds and sends a captain-ready packet. At
 * start and at quit, a save file number equal to SaveManager's is replaced by 0.
 */
using System.Collections;
using Dawn.Internal;
using Diomedes.Shared;
using UnityEngine;

namespace Diomedes.Client.Patch;

internal static class GameNetworkManagerPatch
{
    internal static void Init()
    {
        On.GameNetworkManager.SetLobbyJoinable += BroadcastCaptainReady;

        On.Terminal.Start += SetCredits;
        On.GameNetworkManager.Start += FixSaveName;

        On.GameNetworkManager.OnApplicationQuit += PreventSavingDiomedesSaveFileNum;
    }

    private static void SetCredits(On.Terminal.orig_Start orig, Terminal self)
    {
        orig(self);

        // Credits are only overridden on the server, before the game has started, while a match
        // exists.
        if (DiomedesPlugin.CurrentMatch == null) return;
        if (!self.IsServer || GameNetworkManager.Instance.gameHasStarted) return;

        // The quota's starting value and the terminal's current balance both get the same match
        // setting.
        TimeOfDayRefs.Instance.quotaVariables.startingCredits = DiomedesPlugin.CurrentMatch.GameMode.MainSettings.StartingCredits;
        self.groupCredits = DiomedesPlugin.CurrentMatch.GameMode.MainSettings.StartingCredits;
    }

    private static void FixSaveName(On.GameNetworkManager.orig_Start orig, GameNetworkManager self)
    {
        // Resetting before orig means the original start code sees slot 0, not the match save
        // number.
        if (self.saveFileNum == DiomedesPlugin.SaveManager.SaveFileNum)
            self.saveFileNum = 0;

        orig(self);

        // WaitUntil re-checks every frame, so the connection waits for a non-empty username.
        self.StartCoroutine(WaitForUsernameBeforeConnect(self));
    }

    private static void PreventSavingDiomedesSaveFileNum(On.GameNetworkManager.orig_OnApplicationQuit orig, GameNetworkManager self)
    {
        if (self.saveFileNum == DiomedesPlugin.SaveManager.SaveFileNum)
            self.saveFileNum = 0;

        orig(self);
    }

    private static void BroadcastCaptainReady(On.GameNetworkManager.orig_SetLobbyJoinable orig, GameNetworkManager self, bool joinable)
    {
        orig(self, joinable);
        DiomedesPlugin.Logger.Debug("GameNetworkManager.SetLobbyJoinable, joinable = {Joinable}", joinable);
        if (joinable)
        {
            // The hook runs for both values, but only true schedules the delayed packet.
            self.StartCoroutine(DelaySendingReady(5));
        }
    }

    private static IEnumerator DelaySendingReady(int delay)
    {
        yield return new WaitForSeconds(delay);
        DiomedesPlugin.Logger.Debug("DelaySendingReady, Current Lobby null: {CurrentLobbyNull}, CurrentMatch null: {CurrentMatchNull}", !GameNetworkManager.Instance.currentLobby.HasValue, DiomedesPlugin.CurrentMatch == null);

        // The match is checked again because it may have ended during the delay.
        if (DiomedesPlugin.CurrentMatch == null) yield break;

        DiomedesPlugin.Logger.Debug("Sending CaptainReady packet");

        // If there is no current lobby, 0 is sent as the lobby ID.
        ulong lobbyID = 0;
        if (GameNetworkManager.Instance.currentLobby.HasValue)
            lobbyID = GameNetworkManager.Instance.currentLobby.Value.Id;

        DiomedesPlugin.NetworkManager.SendPacket(new CaptainReadyPacket
        {
            LobbyID = lobbyID
        });

        // A crew with exactly one user also sends the crew-ready packet itself.
        if (DiomedesPlugin.CurrentMatch.LocalUserCrew.Users.Length == 1)
        {
            DiomedesPlugin.NetworkManager.SendPacket(CrewReadyPacket.Instance);
        }
    }

    private static IEnumerator WaitForUsernameBeforeConnect(GameNetworkManager self)
    {
        yield return new WaitUntil(() => !string.IsNullOrEmpty(self.username));
        DiomedesPlugin.Logger.Debug("GameNetworkManager.username is {Username}", self.username);
        DiomedesPlugin.NetworkManager.Connect(DiomedesPlugin.ConductorAddress);
    }
}
