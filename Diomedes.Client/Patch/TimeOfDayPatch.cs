/*
 * Adapts quota timing, payouts and monitors to the running match. Two IL edits inside
 * SetNewProfitQuota let the game mode override the next profit quota and the overtime bonus. An On
 * hook on the same method sends the quota result to the server before vanilla runs. Monitor text
 * is rewritten after each refresh. After the client sync the buying rate is recalculated through
 * the pin hook, so AlwaysMaxBuyRate can hold the rate at 1.
 */
using Dawn;
using Diomedes.Client.GameMode;
using Diomedes.Shared;
using Diomedes.Shared.Data;
using Diomedes.Shared.GameMode.GameSettings;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using UnityEngine;

namespace Diomedes.Client.Patch;

internal static class TimeOfDayPatch {
    internal static void Init() {
        IL.TimeOfDay.SetNewProfitQuota += SetNewProfitQuotaForMatch;
        On.TimeOfDay.UpdateProfitQuotaCurrentTime += UpdateProfitQuotaTime;

        On.TimeOfDay.SetNewProfitQuota += SyncSoldQuota;
        On.TimeOfDay.SyncNewProfitQuotaClientRpc += RecalculateBuyingRateCorrectly;
        On.TimeOfDay.SetBuyingRateForDay += PinBuyingRate;
    }

    private static void SetNewProfitQuotaForMatch(ILContext il) {
        var next = new ILCursor(il);
        if (!next.TryGotoNext(
            t => t.MatchLdarg(0),
            t => t.MatchLdcI4(0),
            t => t.MatchStfld<TimeOfDay>("quotaFulfilled")
        )) {
            DiomedesPlugin.Logger.Error("Failed to patch TimeOfDay.SetNewProfitQuota (1)");
            return;
        }

        // Inserted just before quotaFulfilled is reset, once vanilla has computed its new quota.
        // SetQuota overwrites profitQuota and NoQuota sets it to 1; VanillaQuota, or no match,
        // keeps vanilla's value.
        next.Emit(OpCodes.Ldarg_0);
        next.EmitDelegate((TimeOfDay self) => {
            if (DiomedesPlugin.CurrentMatch != null) {
                var dynamicQuota = DiomedesPlugin.CurrentMatch.GameMode.DetermineQuota(self.timesFulfilledQuota);
                switch (dynamicQuota) {
                    case QuotaRequirement.SetQuota set: {
                        DiomedesPlugin.CurrentMatch.GameMode.Logger.Debug("Updating profit quota: {previous} -> {next}",
                            self.profitQuota, set.Requirement);
                        self.profitQuota = set.Requirement;
                        return;
                    }
                    case QuotaRequirement.NoQuota: {
                        DiomedesPlugin.CurrentMatch.GameMode.Logger.Debug("Updating profit quota: {previous} -> {next}", self.profitQuota, "NONE");
                        self.profitQuota = 1;
                        return;
                    }
                }
            }
        });

        if (!next.TryGotoNext(
            t => t.MatchLdarg(0),
            t => t.MatchLdcI4(0),
            t => t.MatchStfld<TimeOfDay>("hasShownAdThisQuota")
        )) {
            DiomedesPlugin.Logger.Error("Failed to patch TimeOfDay.SetNewProfitQuota (2)");
            return;
        }

        // Inserted before hasShownAdThisQuota is reset. Local 2 is passed in as the overtime
        // bonus, transformed by the game mode during a match, and stored back so the rest of the
        // method uses the new value.
        next.Emit(OpCodes.Ldarg_0);
        next.Emit(OpCodes.Ldloc_2);
        next.EmitDelegate((TimeOfDay self, int overtimeBonus) => {
            return DiomedesPlugin.CurrentMatch != null
                ? DiomedesPlugin.CurrentMatch.GameMode.TransformOvertime(overtimeBonus)
                : overtimeBonus;
        });
        next.Emit(OpCodes.Stloc_2);
    }


    private static void UpdateProfitQuotaTime(On.TimeOfDay.orig_UpdateProfitQuotaCurrentTime orig, TimeOfDay self) {
        orig.Invoke(self);
        if (DiomedesPlugin.CurrentMatch == null) return;


        // Replace the text above the deadline text to show match stats. And the profit quota text just due to slop.
        if (DiomedesPlugin.CurrentMatch.GameMode is ClientKnockoutGame knockoutGame) {
            // Zero or negative profit shows the open-ended goal text; otherwise, with 450 sold for
            // example, it shows PROFIT: $450.
            if (self.quotaFulfilled <= 0) {
                StartOfRound.Instance.profitQuotaMonitorText.text =
                    "AS MUCH PROFIT AS POSSIBLE";
            } else {
                StartOfRound.Instance.profitQuotaMonitorText.text =
                    $"PROFIT: ${self.quotaFulfilled}";
            }
            StartOfRound.Instance.deadlineMonitorText.text +=
                $"\nLIVES: {knockoutGame.Lives}\n{knockoutGame.CompletedCrews}/{knockoutGame.AliveCrews} DONE";
            self.profitQuota = 0; // Hack to not make the deadline timer start after working val >= profitQuota
        }

        if (DiomedesPlugin.CurrentMatch.GameMode is ClientRaceGame raceGame) {
            // Prefixes the quota count; for example, timesFulfilledQuota 1 with a target of 5
            // shows QUOTA 2/5 above the vanilla deadline text.
            StartOfRound.Instance.deadlineMonitorText.text =
                $"QUOTA {self.timesFulfilledQuota + 1}/{raceGame.GameSettings.TargetQuota}\n" + StartOfRound.Instance.deadlineMonitorText.text;
        }

        // Both monitor backgrounds get the same fixed color in every match mode, reapplied on each
        // refresh.
        StartOfRound.Instance.deadlineMonitorBGImage.color = new Color(0.5294118f, 0.019607844f, 0.8f, 1f);
        StartOfRound.Instance.profitQuotaMonitorBGImage.color = new Color(0.5294118f, 0.019607844f, 0.8f, 1f);
    }

    /* This is called on all clients when the quota is ended.
     * TimeOfDay.SetNewProfitQuota isn't called on clients. Rather SyncNewProfitQuotaClientRpc on the host.
     * Considering that we send packets for marking day end, we can also include each day's profit.
     */
    private static void SyncSoldQuota(On.TimeOfDay.orig_SetNewProfitQuota orig, TimeOfDay self) {
        if (DiomedesPlugin.CurrentMatch == null) {
            orig.Invoke(self);
            return;
        }

        DiomedesPlugin.CurrentMatch.Logger.Debug("TimeOfDay.SetNewProfitQuota, timeUntilDeadline = {timeUntilDeadline}, quotaFulfilled = {quotaFulfilled}", self.timeUntilDeadline, self.quotaFulfilled);

        // No firing emulation
        if (self.timeUntilDeadline > 0 && self.quotaFulfilled == 0) {
            // Returning before orig means vanilla's quota rollover does not run and no packet is
            // sent while time remains and nothing has been sold.
            return;
        }
        DiomedesPlugin.CurrentMatch.Logger.Debug("Sending QuotaCompleted packet");
        StartOfRoundPatch.CurrentDay = -1;


        // Passed compares sold scrap with the current quota; for example, 300 sold against a quota
        // of 250 passes.
        var quotaResults = new QuotaResults {
            ScrapSold = self.quotaFulfilled,
            Passed = self.quotaFulfilled >= self.profitQuota,
        };
        DiomedesPlugin.NetworkManager.SendPacket(new QuotaCompletedPacket { Results = quotaResults });

        DiomedesPlugin.CurrentMatch.GameMode.OnInitDay(TimeOfDay.Instance.timesFulfilledQuota + 1 /* This changes after regular code runs. */, 0);

        orig.Invoke(self);
    }

    private static void RecalculateBuyingRateCorrectly(On.TimeOfDay.orig_SyncNewProfitQuotaClientRpc orig,
        TimeOfDay self,
        int newProfitQuota, int overtimeBonus, int fulfilledQuota) {
        orig.Invoke(self, newProfitQuota, overtimeBonus, fulfilledQuota);
        if (DiomedesPlugin.CurrentMatch == null) return;

        // Remove lovely slap in the face
        DiomedesPlugin.CurrentMatch.Logger.Debug("Forcing company buying rate recalculation!");
        // This call goes through PinBuyingRate, so vanilla's rate is recomputed and then pinned to
        // 1 when the company flag is set.
        self.SetBuyingRateForDay();
    }

    private static void PinBuyingRate(On.TimeOfDay.orig_SetBuyingRateForDay orig,
        TimeOfDay self) {
        orig.Invoke(self);
        if (DiomedesPlugin.CurrentMatch == null) return;

        // Applied after orig, so it overrides whatever rate vanilla just computed.
        if (DiomedesPlugin.CurrentMatch.GameMode.CompanySettings.Flags.HasFlag(CompanyFlags.AlwaysMaxBuyRate))
            StartOfRound.Instance.companyBuyingRate = 1;
    }
}
