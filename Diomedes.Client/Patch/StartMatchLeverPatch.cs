/*
 * Controls the ship lever during a match. Each Update pass that would refresh the lever instead
 * asks the predicates, in order, whether pulling is allowed. In knockout, PullLever is intercepted
 * so the host asks the server to start the day instead of running vanilla code. Outside a match
 * both hooks just call through.
 */
using Dawn;
using Dawn.Internal;
using Diomedes.Client.GameMode;
using Diomedes.Client.GameMode.StartWhenLeverPulledPredicates;
using Diomedes.Shared;
using Diomedes.Shared.GameMode.GameSettings;

namespace Diomedes.Client.Patch;

internal static class StartMatchLeverPatch {
    /// <summary>
    /// Order matters: the first predicate to fail supplies the hover tip, so StartingSoon takes
    /// precedence over Knockout.
    /// </summary>
    private static List<IMatchLeverPredicate> _predicates = [
        new StartingSoonLeverPredicate(),
        new KnockoutLeverPredicate()
    ];

    internal static void Init() {
        On.StartMatchLever.PullLever += CancelPullingInKnockout;
        On.StartMatchLever.Update += DontAllowPullingLever;
    }

    private static void DontAllowPullingLever(On.StartMatchLever.orig_Update orig, StartMatchLever self) {
        if (DiomedesPlugin.CurrentMatch == null) {
            orig(self);
            return;
        }

        if (self.triggerScript.disabledHoverTip == null) self.triggerScript.disabledHoverTip = string.Empty;

        // Only keep going if we update
        if (self.updateInterval > 0) {
            orig(self);
            return;
        }

        // Vanilla Update is not called on this path. The lever is reset to interactable and only a
        // failing predicate turns it off; for example, reason Waiting becomes the tip [ Waiting ].
        self.triggerScript.interactable = true;

        var leverState =
            StartOfRoundRefs.Instance.inShipPhase ? MatchLeverState.InShip : MatchLeverState.NotInShip;

        foreach (var predicate in _predicates) {
            if (predicate.Evaluate(leverState) is MatchLeverResult.FailResult { Reason: var reason }) {
                self.triggerScript.disabledHoverTip = $"[ {reason} ]";
                self.triggerScript.interactable = false;
                break;
            }
        }
    }

    private static void CancelPullingInKnockout(On.StartMatchLever.orig_PullLever orig, StartMatchLever self) {
        if (self.leverHasBeenPulled && DiomedesPlugin.CurrentMatch != null &&
            DiomedesPlugin.CurrentMatch.GameModeType == GameModeType.Knockout) {
            // Only the host sends StartDayPacket, but every client returns before orig, so the
            // vanilla pull never runs on this path.
            if (DiomedesPlugin.CurrentMatch.IsHost) {
                DiomedesPlugin.CurrentMatch.GameMode.Logger.Debug("Sending starting day packet!");
                DiomedesPlugin.NetworkManager.SendPacket(new StartDayPacket());
            }

            return;
        }

        orig(self);
    }
}
