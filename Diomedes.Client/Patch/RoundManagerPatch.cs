/*
 * Adjusts round setup during a match. An IL edit makes the hourly enemy spawn routine jump over
 * part of its body while a match is running. A hook logs the map seed, moon and quota/day after
 * the random generators are initialised. Init registers both.
 */
using Dawn;
using Diomedes.Client.GameMode;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using Serilog.Context;
// ReSharper disable ConvertIfStatementToReturnStatement

namespace Diomedes.Client.Patch;

internal static class RoundManagerPatch {
    internal static void Init() {
        On.RoundManager.InitializeRandomNumberGenerators += InitializeRandomNumberGenerators;
        IL.RoundManager.AdvanceHourAndSpawnNewBatchOfEnemies += AdvanceHourAndSpawnNewBatchOfEnemies;
    }

    private static void AdvanceHourAndSpawnNewBatchOfEnemies(ILContext il) {
        var next = new ILCursor(il);
        // The label is found first and the cursor then searches backwards from it, so the spawn
        // index reset must come before the PlotOutEnemiesForNextHour call. If either search fails,
        // nothing is emitted and the method runs unchanged.
        if (!next.TryGotoNext(MoveType.Before,
            x => x.MatchLdarg(0),
            x => x.MatchCall<RoundManager>("PlotOutEnemiesForNextHour")
        )) {
            DiomedesPlugin.Logger.Error("Failed to patch RoundManager.AdvanceHourAndSpawnNewBatchOfEnemies (1)");
            return;
        }

        var label = next.MarkLabel();

        if (!next.TryGotoPrev(MoveType.After,
            x => x.MatchLdarg(0),
            x => x.MatchLdcI4(0),
            x => x.MatchStfld<RoundManager>("currentEnemySpawnIndex")
        )) {
            DiomedesPlugin.Logger.Error("Failed to patch RoundManager.AdvanceHourAndSpawnNewBatchOfEnemies (2)");
            return;
        }

        // Inserted right after currentEnemySpawnIndex is reset. When IsInMatch returns true,
        // control branches to the plot call and skips every instruction between the two.
        next.EmitDelegate(DiomedesPlugin.IsInMatch);
        next.Emit(OpCodes.Brtrue, label);
    }

    private static void InitializeRandomNumberGenerators(On.RoundManager.orig_InitializeRandomNumberGenerators orig,
        RoundManager self) {
        orig(self);

        if (DiomedesPlugin.CurrentMatch != null) {
            // The using scope attaches MatchId to every log event written inside this block.
            using var _ = LogContext.PushProperty("MatchId", DiomedesPlugin.CurrentMatch.ID);
            DiomedesPlugin.Logger.Information(
                "Generating!\nRandom map seed = {randomSeed}\nMoon = {moonName}\nCurrent Day = Q{quota}D{day}",
                StartOfRound.Instance.randomMapSeed, self.currentLevel.PlanetName, TimeOfDay.Instance.timesFulfilledQuota,
                StartOfRoundPatch.CurrentDay);
        }
    }
}
