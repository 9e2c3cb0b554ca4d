/*
 * Checks the race rules. Generated schedules must keep moon tiers, exclusions, duplicates and
 * determinism across many seeds from RaceTests.Generate. The quota must follow its formula, and
 * overtime is dropped unless allowed. Auto-sell must sell just enough scrap at the start of a day
 * and pay exactly the quota. The last two tests host a match and leave it in a finally block. Sell
 * resets credits and clears leftover scrap so each case starts on its own.
 */
using Dawn;
using Diomedes.Client;
using Diomedes.Client.GameMode;
using Diomedes.Shared.Data.Settings;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Tests.Game;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Diomedes.Tests;

[Collection(GameCollection.Name)]
public class RaceRulesTests(GameFixture game)
{
    [Theory]
    [InlineData(1)]
    [InlineData(3)]
    [InlineData(5)]
    public void EachQuotaHasThreeDifferentMoonsOfTheTierOfItsThirdOfTheRace(int target)
    {
        var tiers = new[] { DiomedesTags.Earlygame, DiomedesTags.Midgame, DiomedesTags.Lategame };
        // The expected tier index of each quota is picked by target / 2. Target 1 gives [0], 3
        // gives [0, 1, 2], and 5 gives [0, 0, 1, 1, 2], so each quota takes the tier of the third
        // of the race it falls in.
        var expected = new[] { new int[] { 0 }, [0, 1, 2], [0, 0, 1, 1, 2] }[target / 2];
        foreach (var seed in Enumerable.Range(1, 20))
        {
            var quotas = RaceTests.Generate(seed, target: target).Quotas;
            Assert.Equal(expected.Length, quotas.Count);
            foreach (var (quota, tier) in quotas.Zip(expected))
            {
                Assert.Equal(3, quota.Days.Select(day => day.MoonKey).Distinct().Count());
                Assert.All(quota.Days, day => Assert.True(Moon(day.MoonKey.Key).HasTag(tiers[tier])));
            }
        }
    }

    [Fact]
    public void DineOnlyWhenIncludedNeverGordionOrExcludedMoonsDuplicatesOnlyWhenAllowed()
    {
        // Generates 60 seeds, each with a target of 3, and returns every quota's moon keys.
        IEnumerable<string[]> Quotas(bool dine, bool duplicates) => Enumerable.Range(1, 60)
            .SelectMany(seed => RaceTests.Generate(seed, dine, 3, duplicates).Quotas)
            .Select(quota => quota.Days.Select(day => day.MoonKey.Key).ToArray());

        var plain = Quotas(false, false).SelectMany(days => days).ToHashSet();
        var withDine = Quotas(true, false).SelectMany(days => days).ToHashSet();
        Assert.DoesNotContain("dine", plain);
        Assert.Contains("dine", withDine);
        Assert.All(plain.Concat(withDine), moon => Assert.False(moon == "gordion" || Moon(moon).HasTag(DiomedesTags.MoonGenExclude)));
        // With duplicates allowed, at least one quota among all 60 seeds must repeat a moon.
        Assert.Contains(Quotas(false, true), days => days.Distinct().Count() < 3);
    }

    [Fact]
    public void TheSameSeedGivesTheSameSchedule()
    {
        // Writes every day as moon:seed, so both the moon order and the day seeds must match.
        string Schedule(int seed) => string.Join(",", RaceTests.Generate(seed).Quotas.SelectMany(q => q.Days).Select(d => $"{d.MoonKey.Key}:{d.Seed}"));

        Assert.Equal(Schedule(11), Schedule(11));
        Assert.NotEqual(Schedule(11), Schedule(12));
    }

    [Fact]
    public void TheQuotaFollowsTheFormulaAndOvertimeIsPaidOnlyWhenAllowed()
    {
        try
        {
            var race = (ClientRaceGame)MatchSetup.Host(GameModeType.Race).GameMode;
            race.GameSettings.Formula = new QuotaFormula { Starting = 250, LinearIncrease = 75 };

            // Starting 250 plus 75 per quota gives 250, 325 and 400 for quotas 0 to 2.
            Assert.Equal([250, 325, 400], Enumerable.Range(0, 3).Select(q => ((QuotaRequirement.SetQuota)race.DetermineQuota(q)).Requirement));
            // Overtime of 90 is cut to 0 by default and only kept once AllowOvertime is set.
            Assert.Equal(0, race.TransformOvertime(90));
            race.MainSettings.AllowOvertime = true;
            Assert.Equal(90, race.TransformOvertime(90));
        }
        finally { MatchSetup.Leave(); }
    }

    [Fact]
    public void AutoSellSellsNonWeaponsThenSpecialItemsThenWeaponsUpToTheQuotaAndPaysJustTheQuota()
    {
        try
        {
            var race = RaceTests.StartRace();
            StartOfRound.Instance.ChangeLevel(3);
            // All four cases sell against a quota of 100.
            TimeOfDay.Instance.profitQuota = 100;

            // Gold worth 150 covers 100 alone, so the shotgun stays. The next case sells gold 60
            // and shovel 50, 110 in all, and again keeps the shotgun.
            Sell(race, ("Shotgun", 80, false), ("Gold bar", 150, true));
            Sell(race, ("Gold bar", 60, true), ("Shovel", 50, true), ("Shotgun", 80, false));
            // Gold 60 plus shovel 10 is only 70, so the expected sale is gold and shotgun, 140,
            // while the shovel stays.
            Sell(race, ("Gold bar", 60, true), ("Shovel", 10, false), ("Shotgun", 80, true));
            var from = game.Mark();
            // Gold 60 plus shotgun 30 is 90, below 100. Nothing is sold and the HUD tip is
            // expected instead.
            Sell(race, ("Gold bar", 60, false), ("Shotgun", 30, false));
            Assert.True(game.Printed("[HUD tip] Auto Sell: Did not detect enough scrap to sell", from, 1));
        }
        finally { MatchSetup.Leave(); }
    }

    private static void Sell(ClientRaceGame race, params (string name, int value, bool sold)[] items)
    {
        var terminal = Object.FindObjectOfType<Terminal>();
        // Credits start at 5 so that a sale is visible as the jump to the quota of 100.
        terminal.groupCredits = 5;
        var spawned = items.Select(item => RaceTests.Scrap(item.name, item.value)).ToArray();
        race.OnDayStart();
        // The wait's result is ignored; the assertions below report any mismatch.
        EngineLoop.RunUntil(() => spawned.Count(s => s == null) == items.Count(item => item.sold), 1);

        // A destroyed Unity object compares equal to null, so a null entry means that item was
        // sold.
        Assert.Equal(items.Select(item => item.sold), spawned.Select(s => s == null));
        Assert.Equal(items.Any(item => item.sold) ? 100 : 5, terminal.groupCredits);
        foreach (var left in spawned.Where(s => s != null))
            Object.Destroy(left.gameObject);
        Assert.True(EngineLoop.RunUntil(() => spawned.All(s => s == null), 1));
    }

    private static DawnMoonInfo Moon(string key) => LethalContent.Moons.Values.Single(moon => moon.Key.Key == key);
}
