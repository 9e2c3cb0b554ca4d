/*
 * Hooks the ship round flow to drive match day tracking. CurrentDay is shared with TerminalPatch
 * and TimeOfDayPatch: Awake resets it to 0 and each SetShipReadyToLand increments it. Ending a
 * quota sets it to -1, so the following landing brings it back to 0. The same hooks send day
 * results, manual ejects and crew readiness to the server as packets, and replace vanilla firing
 * with a credit reset. An IL edit replaces every read of the starting quota with the game mode's
 * quota for index 0.
 */
using Dawn;
using Dawn.Internal;
using Dawn.Utils;
using Diomedes.Client.GameMode;
using Diomedes.Shared;
using Diomedes.Shared.Data;
using Diomedes.Shared.GameMode.GameSettings;
using MonoMod.Cil;

namespace Diomedes.Client.Patch;

internal static class StartOfRoundPatch {
    /// <summary>
    /// Zero-based day within the current quota; -1 marks that a quota has just ended.
    /// </summary>
    public static int CurrentDay = 0;

    internal static void Init() {
        IL.StartOfRound.SetTimeAndPlanetToSavedSettings += ChangeSingletonStartingQuota;

        On.StartOfRound.ManuallyEjectPlayersServerRpc += ManuallyEjectPlayersServerRpc;
        On.StartOfRound.Awake += OnAwake;
        On.StartOfRound.SetShipReadyToLand += RaceUpdateDay;

        // Never fire players when playing a diomedes match
        On.StartOfRound.FirePlayersAfterDeadlineClientRpc += CancelFiringPlayers;

        On.StartOfRound.OnClientConnect += OnClientConnect;
    }

    private static void OnAwake(On.StartOfRound.orig_Awake orig, StartOfRound self) {
        orig.Invoke(self);

        CurrentDay = 0;

        if (DiomedesPlugin.CurrentMatch != null) {
            if (!DiomedesPlugin.CurrentMatch.GameMode.MainSettings.AllowVanillaLogging) {
                DiomedesPlugin.Logger.Information("A majority of logs will be disabled while in-game");
            }

            // Registered on each Awake, so the game mode's OnDayStart runs whenever this
            // StartOfRound's StartNewRoundEvent fires.
            self.StartNewRoundEvent.AddListener(DiomedesPlugin.CurrentMatch.GameMode.OnDayStart);
        }
    }

    private static void ManuallyEjectPlayersServerRpc(On.StartOfRound.orig_ManuallyEjectPlayersServerRpc orig,
        StartOfRound self) {
        if (DiomedesPlugin.CurrentMatch != null) {
            // The packet is sent whenever a match is running, even when the game mode then refuses
            // the eject and orig is skipped.
            DiomedesPlugin.NetworkManager.SendPacket(new ManualEjectPacket());
            if (!DiomedesPlugin.CurrentMatch.GameMode.AllowManualEject()) return;
        }

        orig.Invoke(self);
    }

    private static void ChangeSingletonStartingQuota(ILContext il) {
        var next = new ILCursor(il);

        while (
            next.TryGotoNext(
                x => x.MatchCall<TimeOfDay>("get_Instance"),
                x => x.MatchLdfld<TimeOfDay>("quotaVariables"),
                x => x.MatchLdfld<QuotaSettings>("startingQuota")
            )) {
            // Each match of the three loads is removed and replaced in place by a delegate
            // returning an int: vanilla startingQuota, 0 for NoQuota, or the set requirement.
            next.RemoveRange(3);
            next.EmitDelegate(() => {
                var quota = QuotaRequirement.KeepVanilla();
                if (DiomedesPlugin.CurrentMatch != null)
                    quota = DiomedesPlugin.CurrentMatch.GameMode.DetermineQuota(0);
                return quota switch {
                    QuotaRequirement.VanillaQuota => TimeOfDay.Instance.quotaVariables.startingQuota,
                    QuotaRequirement.NoQuota      => 0,
                    QuotaRequirement.SetQuota set => set.Requirement,
                };
            });
        }
    }

    private static void RaceUpdateDay(On.StartOfRound.orig_SetShipReadyToLand orig, StartOfRound self) {
        orig.Invoke(self);
        if (DiomedesPlugin.CurrentMatch == null) return;


        CurrentDay++;
        DiomedesPlugin.Logger.Debug("Completed day: {day}", CurrentDay);

        DiomedesPlugin.CurrentMatch.GameMode.OnInitDay(TimeOfDay.Instance.timesFulfilledQuota, CurrentDay);

        // CurrentDay is 0 here only when it was -1 before the increment, that is, on the first
        // landing after a quota ended. Awake's reset to 0 makes the very first landing day 1.
        if (CurrentDay == 0) return; // Don't send day done packets on the first day.

        if (StartOfRound.Instance.IsServer) {
            // Both fields are narrowed to byte, so values above 255 wrap.
            var results = new DayResults {
                // After setting ship off planet, the day/quota number will tick up, that's why we use the previous ones
                Quota = (byte)(TimeOfDay.Instance.timesFulfilledQuota + 1),
                Day = (byte)CurrentDay,
            };
            DiomedesPlugin.CurrentMatch.Logger.Debug("Completed day: {day}", results);
            DiomedesPlugin.NetworkManager.SendPacket(new DayCompletedPacket { Results = results });
        }
    }

    private static void CancelFiringPlayers(On.StartOfRound.orig_FirePlayersAfterDeadlineClientRpc orig,
        StartOfRound self, int[] endGameStats, bool abridgedVersion) {
        if (DiomedesPlugin.CurrentMatch == null) {
            orig.Invoke(self, endGameStats, abridgedVersion);
            return;
        }

        // If we're in a diomedes match, cancel the default firing and update to just the other diomedes methods
        CurrentDay = -1;
        self.firingPlayersCutsceneRunning = false;
        if (self.IsHost) {
            TimeOfDay.Instance.SyncNewProfitQuotaClientRpc(TimeOfDay.Instance.profitQuota, 0,
                TimeOfDay.Instance.timesFulfilledQuota);
            self.AllPlayersHaveRevivedClientRpc();
        }

        // Example: after the second quota timesFulfilledQuota is 2, so completedDay is 1. A race
        // crew then gets that quota's set requirement as credits and has its dropship cleared;
        // other modes, or completedDay below 0, get 60. The cast requires the race mode to return
        // SetQuota here.
        var completedDay = TimeOfDay.Instance.timesFulfilledQuota - 1;
        var credits = 60;
        if (completedDay >= 0 && DiomedesPlugin.CurrentMatch.GameModeType == GameModeType.Race) {
            credits = ((QuotaRequirement.SetQuota)DiomedesPlugin.CurrentMatch.GameMode.DetermineQuota(completedDay)).Requirement;
            TerminalRefs.Instance.numberOfItemsInDropship = 0;
            TerminalRefs.Instance.ClearBoughtItems();
        }

        TerminalRefs.Instance.groupCredits = credits;

        DiomedesPlugin.CurrentMatch.GameMode.OnInitDay(TimeOfDay.Instance.timesFulfilledQuota, 0);
    }

    private static void OnClientConnect(On.StartOfRound.orig_OnClientConnect orig, StartOfRound self, ulong clientId) {
        orig.Invoke(self, clientId);
        if (DiomedesPlugin.CurrentMatch == null) return;

        DiomedesPlugin.CurrentMatch.Logger.Debug("StartOfRound.OnClientConnect. connected players = {connectedPlayers}", self.connectedPlayersAmount);
        // Compares connected players plus one with the crew size. With 4 crew members the packet
        // is sent once connectedPlayersAmount reaches 3, and again on any later connect.
        if (self.IsHost && self.connectedPlayersAmount + 1 >= DiomedesPlugin.CurrentMatch.LocalUserCrew.Users.Length) {
            DiomedesPlugin.NetworkManager.SendPacket(CrewReadyPacket.Instance);
        }

        // Shown regardless of the host check, whenever the game mode supplies a tip.
        var tip = DiomedesPlugin.CurrentMatch.GameMode.GetIntroTip();
        if (tip != null) {
            HUDManager.Instance.DisplayTip(tip);
        }
    }
}
