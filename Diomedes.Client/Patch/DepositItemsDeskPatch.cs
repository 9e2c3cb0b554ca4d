/*
 * Hooks the company deposit desk so it follows match rules. Init installs every hook, and outside
 * a match each hook calls the original unchanged. Two hooks zero the scrap value of dead bodies
 * before a sale and before the credits display when the Race or Knockout scrap settings forbid
 * selling them. The attack hook blocks the desk's attack unless the company flags allow it. In
 * Race mode, an IL patch and a credits hook cap sales at the profit quota.
 */
using System;
using Diomedes.Client.GameMode;
using Diomedes.Shared.GameMode.GameSettings;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using UnityEngine;

namespace Diomedes.Client.Patch;

public class DepositItemsDeskPatch
{
    internal static void Init()
    {
        On.DepositItemsDesk.Attack += DenyAttack;
        IL.DepositItemsDesk.SellItemsOnServer += SellItemsOnServer;
        On.DepositItemsDesk.SellAndDisplayItemProfits += CapTerminalCreditsInRace;
        On.DepositItemsDesk.SellItemsOnServer += DenySellingDeadPlayerBodies;
        // The two DenySellingDeadPlayerBodies overloads share a name and are told apart by their
        // hook delegate types.
        On.HUDManager.DisplayCreditsEarning += DenySellingDeadPlayerBodies;
    }

    private static void DenySellingDeadPlayerBodies(On.HUDManager.orig_DisplayCreditsEarning orig, HUDManager self, int creditsEarned, GrabbableObject[] objectsSold, int newGroupCredits)
    {
        if (DiomedesPlugin.IsNotInMatch())
        {
            orig(self, creditsEarned, objectsSold, newGroupCredits);
            return;
        }
        // Other mode types, such as Bingo, leave settings null, so dead bodies keep their value.
        ScrapClearSettings? settings = null;
        switch (DiomedesPlugin.CurrentMatch!.GameMode)
        {
            case ClientRaceGame raceGame:
                settings = raceGame.ScrapClearSettings;
                break;
            case ClientKnockoutGame knockout:
                settings = knockout.ScrapClearSettings;
                break;
        }

        // The property pattern matches only when settings is non-null and AllowSellingDeadPlayers
        // is false.
        if (settings is { AllowSellingDeadPlayers: false })
        {
            foreach (var item in objectsSold)
            {
                if (item == null) continue;
                if (item.GetComponent<DeadBodyInfo>() == null) continue;
                item.SetScrapValue(0);
            }
        }

        orig(self, creditsEarned, objectsSold, newGroupCredits);
    }

    private static void DenySellingDeadPlayerBodies(On.DepositItemsDesk.orig_SellItemsOnServer orig, DepositItemsDesk self)
    {
        if (DiomedesPlugin.IsNotInMatch())
        {
            orig(self);
            return;
        }
        ScrapClearSettings? settings = null;
        switch (DiomedesPlugin.CurrentMatch!.GameMode)
        {
            case ClientRaceGame raceGame:
                settings = raceGame.ScrapClearSettings;
                break;
            case ClientKnockoutGame knockout:
                settings = knockout.ScrapClearSettings;
                break;
        }
        if (settings is { AllowSellingDeadPlayers: false })
        {
            foreach (var item in self.itemsOnCounter)
            {
                if (item == null) continue;
                if (item.GetComponent<DeadBodyInfo>() == null) continue;
                item.SetScrapValue(0);
            }
        }
        orig(self);
    }

    private static void DenyAttack(On.DepositItemsDesk.orig_Attack orig, DepositItemsDesk self)
    {
        if (DiomedesPlugin.CurrentMatch == null)
        {
            orig(self);
            return;
        }

        if (DiomedesPlugin.CurrentMatch.GameMode.CompanySettings.Flags.HasFlag(CompanyFlags.CanAttack))
        {
            orig(self);
            return;
        }
        // The original is never called, so the attack is skipped and the attacking flag is reset.
        self.attacking = false;
    }

    private static void SellItemsOnServer(ILContext il)
    {
        var cursor = new ILCursor(il);
        // Finds the ldloc.1, dup, ldfld groupCredits sequence and inserts code before it. If the
        // sequence is missing, the error is logged and the method runs unpatched.
        if (!cursor.TryGotoNext(
                MoveType.Before,
                it => it.MatchLdloc(1),
                it => it.MatchDup(),
                it => it.MatchLdfld<Terminal>("groupCredits")))
        {
            DiomedesPlugin.Logger.Error("Failed to patch DepositItemsDesk.SellItemsOnServer");
            return;
        }
        // Local 0 is loaded, passed through the delegate and stored back, so the rest of the
        // method uses the capped amount.
        cursor.Emit(OpCodes.Ldloc_0);
        cursor.EmitDelegate<Func<int, int>>(soldAmount =>
        {
            var match = DiomedesPlugin.CurrentMatch;
            if (match == null) return soldAmount;
            if (match.GameModeType != GameModeType.Race) return soldAmount;
            // Example: with quotaFulfilled 100, profitQuota 130 and soldAmount 50, nextFulfilled
            // is 150 and oversell is 20, so 30 is returned.
            var nextFulfilled = TimeOfDay.Instance.quotaFulfilled + soldAmount;
            var oversell = nextFulfilled - TimeOfDay.Instance.profitQuota;
            match.GameMode.Logger.Debug("Sold '{soldAmount}' worth of scrap. nextFulfilled = {nextFulfilled}, oversell = {oversell}", soldAmount, nextFulfilled, oversell);
            if (oversell > 0)
            {
                match.GameMode.Logger.Debug("Would be over selling, capping it. {soldAmount} -> {soldAmount - oversell}", soldAmount, soldAmount - oversell);
                return soldAmount - oversell;
            }
            match.GameMode.Logger.Debug("Not yet hit quota");
            return soldAmount;
        });
        cursor.Emit(OpCodes.Stloc_0);
    }

    private static void CapTerminalCreditsInRace(On.DepositItemsDesk.orig_SellAndDisplayItemProfits orig, DepositItemsDesk self, int profit, int newGroupCredits)
    {
        if (DiomedesPlugin.IsNotInMatch())
        {
            orig(self, profit, newGroupCredits);
            return;
        }

        if (DiomedesPlugin.CurrentMatch!.GameModeType == GameModeType.Race)
        {
            // Example: with newGroupCredits 500 and profitQuota 300, the original receives 300.
            newGroupCredits = Mathf.Min(newGroupCredits, TimeOfDay.Instance.profitQuota);
        }
        orig(self, profit, newGroupCredits);
    }
}
