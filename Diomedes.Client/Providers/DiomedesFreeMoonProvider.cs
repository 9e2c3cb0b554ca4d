/*
 * Wraps Dawn providers and terminal purchase predicates so that during a match the game mode
 * decides moon prices, which moons the terminal offers and spawn weights; with no current match
 * each wrapper defers to the wrapped original.
 */
using Dawn;
using Diomedes.Client.GameMode;
using Diomedes.Client.Patch;
using Diomedes.Shared.GameMode.Race;

namespace Diomedes.Client.Providers;

public class DiomedesFreeMoonProvider : IProvider<int>
{
    private readonly IProvider<int> original;

    public DiomedesFreeMoonProvider(IProvider<int> original)
    {
        this.original = original;
    }

    public int Provide()
    {
        // A null match or game mode counts as not free and falls through to the original price.
        if (DiomedesPlugin.CurrentMatch?.GameMode?.AreMoonsFree() ?? false)
        {
            // zero = always free
            return 0;
        }
        return original.Provide();
    }
}

public class DiomedesMoonPurchasePredicate : ITerminalPurchasePredicate
{
    private readonly DawnMoonInfo moonInfo;
    private readonly ITerminalPurchasePredicate original;

    public DiomedesMoonPurchasePredicate(DawnMoonInfo moonInfo, ITerminalPurchasePredicate orig)
    {
        this.moonInfo = moonInfo;
        this.original = orig;
    }

    public TerminalPurchaseResult CanPurchase()
    {
        if (DiomedesPlugin.CurrentMatch == null)
        {
            return original.CanPurchase();
        }

        // Bingo lets every moon be bought.
        if (DiomedesPlugin.CurrentMatch.GameMode is ClientBingoGame)
        {
            return TerminalPurchaseResult.Success();
        }

        QuotaInfo? quotaInfo = null;
        if (DiomedesPlugin.CurrentMatch.GameMode is ClientRaceGame raceGame)
        {
            // allow ALL company purchases
            if (moonInfo.HasTag(Tags.Company))
            {
                return TerminalPurchaseResult.Success();
            }

            // The quota entry is picked by how many quotas have been fulfilled so far; a null
            // GameData leaves quotaInfo null, which hides the moon below.
            quotaInfo = raceGame.GameData?.Quotas[TimeOfDay.Instance.timesFulfilledQuota];
        }
        if (DiomedesPlugin.CurrentMatch.GameMode is ClientKnockoutGame knockoutGame)
        {
            quotaInfo = knockoutGame.QuotaData;
        }

        if (quotaInfo == null)
        {
            return TerminalPurchaseResult.Hidden().SetFailure(true);
        }

        // Past the last scheduled day no moon can match, so all are hidden; for example, with 3
        // days a CurrentDay of 3 hides everything.
        if (StartOfRoundPatch.CurrentDay >= quotaInfo.Days.Length)
        {
            return TerminalPurchaseResult.Hidden().SetFailure(true);
        }

        // Only the moon scheduled for the current day stays purchasable.
        if (quotaInfo.Days[StartOfRoundPatch.CurrentDay].MoonKey != moonInfo.Key.Key)
        {
            // hide it from the terminal
            return TerminalPurchaseResult.Hidden().SetFailure(true);
        }
        return TerminalPurchaseResult.Success();
    }
}

public class DiomedesSpawnWeightOverrideProvider : IContextualProvider<int?, DawnMoonInfo, SpawnWeightContext>
{
    private readonly ProviderTable<int?, DawnMoonInfo, SpawnWeightContext> original;
    private readonly int value;

    public DiomedesSpawnWeightOverrideProvider(ProviderTable<int?, DawnMoonInfo, SpawnWeightContext> orig, int value)
    {
        this.original = orig;
        this.value = value;
    }

    public int? Provide(DawnMoonInfo info, SpawnWeightContext ctx)
    {
        if (DiomedesPlugin.CurrentMatch != null)
        {
            // Any current match replaces the weight with the fixed value for every moon and
            // context.
            return value;
        }
        return original.GetFor(info, ref ctx);
    }
}
