/*
 * Tests Bingo board drawing and challenge completion inside the game booted by the shared
 * GameFixture collection. Challenges made through Make register their Cleanup, which Dispose runs
 * before destroying the one GameObject that holds every component a test creates. The plug-in's
 * hooks are not run. Instead, Raise reads a non-public static delegate field of BingoPatches by
 * name and invokes it with the arguments the hook would pass, so each test drives a challenge
 * purely by the sequence of events it raises.
 */
using System.Reflection;
using Dawn;
using Diomedes.Client;
using Diomedes.Client.GameMode.Bingo;
using Diomedes.Client.GameMode.Bingo.Challenges;
using Diomedes.Shared.GameMode.Bingo;
using Diomedes.Tests.Game;
using GameNetcodeStuff;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Diomedes.Tests;

// Bingo's rules: drawing boards; challenges completing from the events the plug-in's hooks raise (raised here directly).
[Collection(GameCollection.Name)]
public class BingoRulesTests(GameFixture _) : IDisposable
{
    /// <summary>
    /// Holds the Cleanup of every challenge made in this test, so each runs when the test ends.
    /// </summary>
    private readonly List<Action> _cleanups = [];
    /// <summary>
    /// Every component from Thing is added to this one object, so destroying it removes them all.
    /// </summary>
    private readonly GameObject _things = new("bingo rule things");

    public void Dispose()
    {
        // Cleanups run before the GameObject is destroyed, while the components they may refer to
        // still exist.
        _cleanups.ForEach(cleanup => cleanup());
        Object.DestroyImmediate(_things);
    }

    // Not constrained to BingoChallenge: the plug-in assembly loads only once the game boots, after the tests are found.
    private T Make<T>(T challenge) where T : class { _cleanups.Add((challenge as BingoChallenge)!.Cleanup); return challenge; }

    /// <summary>
    /// An unknown field name, or a field holding no delegate, fails at the null-forgiving operators
    /// with a NullReferenceException. The args must match the delegate's parameters, or
    /// DynamicInvoke throws.
    /// </summary>
    private static void Raise(string @event, params object[] args) =>
        ((Delegate)typeof(BingoPatches).GetField(@event, BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).DynamicInvoke(args);

    /// <summary>
    /// Every call adds a new component of type T, and set fills it in before it is returned.
    /// </summary>
    private T Thing<T>(Action<T> set) where T : Component { var thing = _things.AddComponent<T>(); set(thing); return thing; }

    /// <summary>
    /// Each repetition raises OnScrapCollected with a new GrabbableObject carrying the registered
    /// item's properties and the given value. For example, times = 2 runs the loop for 2 and 1,
    /// then stops at 0.
    /// </summary>
    private void Collect(NamespacedKey<DawnItemInfo> item, int value, int times = 1)
    {
        while (times-- > 0) Raise("OnScrapCollected", Thing<GrabbableObject>(g => (g.itemProperties, g.scrapValue) = (LethalContent.Items[item].Item, value)));
    }

    [Fact]
    public void ABoardHolds25DifferentRegisteredChallengesAndTheSameSeedDrawsTheSameBoard()
    {
        string[] Draw(int seed)
        {
            // Draws from every registered challenge with a seeded System.Random, so the seed alone
            // decides the board.
            var board = new BingoBoardGenerator(new System.Random(seed), DiomedesContent.Challenges.Values.ToList()).Generate();
            Assert.Equal(new[] { 5, 5 }, new[] { board.Squares.GetLength(0), board.Squares.GetLength(1) });
            // Flattens the 5 by 5 grid into 25 "namespace:key" strings by looking up each square's
            // NamespaceID in the board's Namespaces table. This is the same form the Subset check
            // compares against Key.ToString().
            return board.Squares.Cast<BingoSquare>().Select(s => $"{board.Namespaces[s.NamespaceID]}:{s.Key}").ToArray();
        }

        Assert.Equal(25, Draw(5).Distinct().Count());
        Assert.Subset(DiomedesContent.Challenges.Values.Select(c => c.Key.ToString()).ToHashSet(), Draw(5).ToHashSet());
        // Two boards drawn with seed 5 must match square for square, while seeds 5 and 6 must
        // differ somewhere.
        Assert.Equal(Draw(5), Draw(5));
        Assert.NotEqual(Draw(5), Draw(6));
    }

    [Fact]
    public void LandingCompletesOnlyOnTheNamedMoonInTheNamedWeather()
    {
        var (titan, rend) = (LethalContent.Moons[MoonKeys.Titan], LethalContent.Moons[MoonKeys.Rend]);
        var onTitan = Make(new BC_LandOnMoon { MoonKey = MoonKeys.Titan });
        var eclipsedTitan = Make(new BC_LandOnMoon { MoonKey = MoonKeys.Titan, WeatherKey = WeatherKeys.Eclipsed });
        var eclipsedAnywhere = Make(new BC_LandOnMoon { WeatherKey = WeatherKeys.Eclipsed });
        // Titan is left clear and Rend eclipsed. Landing on Titan completes only the moon-only
        // challenge. Landing on Rend then completes the weather-only one. Titan in eclipse is
        // never seen on a single landing, so that challenge stays open.
        titan.Level.currentWeather = LevelWeatherType.None;
        rend.Level.currentWeather = LevelWeatherType.Eclipsed;

        Raise("OnLand", titan);
        Assert.Equal(new[] { true, false, false }, new[] { onTitan.IsCompleted, eclipsedTitan.IsCompleted, eclipsedAnywhere.IsCompleted });
        Raise("OnLand", rend);
        Assert.Equal(new[] { true, false, true }, new[] { onTitan.IsCompleted, eclipsedTitan.IsCompleted, eclipsedAnywhere.IsCompleted });
        // Puts Rend's weather back, because the moon's Level is game content shared with later
        // tests.
        rend.Level.currentWeather = LevelWeatherType.None;
    }

    [Fact]
    public void APlayerDeathCompletesOnlyByTheNamedCauseInTheNamedPlace()
    {
        var drownInside = Make(new BC_PlayerDeath("") { CauseOfDeath = CauseOfDeath.Drowning, DeathLocation = BC_PlayerDeath.Location.Inside });
        var player = Thing<PlayerControllerB>(p => (p.isInsideFactory, p.isInHangarShipRoom) = (false, false));

        // The first death has the right cause in the wrong place (outside), and the second is in
        // the right place with the wrong cause. Only the third matches both.
        Raise("OnPlayerDied", player, CauseOfDeath.Drowning);
        player.isInsideFactory = true;
        Raise("OnPlayerDied", player, CauseOfDeath.Mauling);
        Assert.False(drownInside.IsCompleted);
        Raise("OnPlayerDied", player, CauseOfDeath.Drowning);
        Assert.True(drownInside.IsCompleted);
    }

    [Fact]
    public void AnEnemyKillCompletesOnlyForTheNamedTypeInTheNamedPlace()
    {
        var butlerInside = Make(new BC_EnemyDeath("") { EnemyKey = EnemyKeys.Butler, DeathLocation = BC_EnemyDeath.Location.Inside });
        EnemyAI Enemy(NamespacedKey<DawnEnemyInfo> type, bool outside) =>
            Thing<EnemyAI>(e => (e.enemyType, e.isOutside) = (LethalContent.Enemies[type].EnemyType, outside));

        // A Masked inside is the wrong type, and a Butler outside is the wrong place. Only the
        // inside Butler below completes the challenge.
        Raise("OnEnemyKilled", Enemy(EnemyKeys.Masked, false));
        Raise("OnEnemyKilled", Enemy(EnemyKeys.Butler, true));
        Assert.False(butlerInside.IsCompleted);
        Raise("OnEnemyKilled", Enemy(EnemyKeys.Butler, false));
        Assert.True(butlerInside.IsCompleted);
    }

    [Fact]
    public void CollectedScrapCompletesForTheNamedItemWithinItsValueOrItsCountInADay()
    {
        var cheapDuck = Make(new BC_CollectScrap("") { ItemKey = ItemKeys.RubberDucky, MaxValue = 25 });
        var threeHives = Make(new BC_CollectScrap("") { ItemKey = ItemKeys.Hive, UseCountNotValue = true, MaxValue = 3, ResetDaily = true });

        // The gold bar is the wrong item, and a duck worth 40 is over MaxValue 25. For the hives,
        // landing on Rend starts a new day for the ResetDaily count, so the count goes 2, back to
        // 0, then 2. The fifth hive below makes 3.
        Collect(ItemKeys.Goldbar, 20);
        Collect(ItemKeys.RubberDucky, 40);
        Collect(ItemKeys.Hive, 50, 2);
        Raise("OnLand", LethalContent.Moons[MoonKeys.Rend]);
        Collect(ItemKeys.Hive, 50, 2);
        Assert.False(cheapDuck.IsCompleted || threeHives.IsCompleted);
        // A duck worth exactly 25 completes, so MaxValue is an inclusive bound.
        Collect(ItemKeys.RubberDucky, 25);
        Collect(ItemKeys.Hive, 50);
        Assert.True(cheapDuck.IsCompleted && threeHives.IsCompleted);

        // A randomizer rolls a value range down to its least value.
        var rolled = Make(new BC_CollectScrap("") { ItemKey = ItemKeys.Goldbar, MinValue = 10, MaxValue = 90, Randomizer = new Random(1) });
        // The bar is worth 95, above the configured MaxValue of 90, yet the challenge completes
        // once its randomizer has rolled the range.
        Collect(ItemKeys.Goldbar, 95);
        Assert.True(rolled.IsCompleted);
    }

    [Fact]
    public void ADaysScrapCompletesFromItsAmount()
    {
        var day500 = Make(new BC_CollectScrapInDay(500));

        // 499 falls short and 500 completes, so the amount is reached at equality.
        Raise("OnEndOfDay", 499);
        Assert.False(day500.IsCompleted);
        Raise("OnEndOfDay", 500);
        Assert.True(day500.IsCompleted);
    }

    [Fact]
    public void QuotasFulfilledShowTheirProgressAndCompleteAt100Percent()
    {
        // A TimeOfDay component whose timesFulfilledQuota the test sets before each OnNewQuota.
        var time = Thing<TimeOfDay>(_ => { });
        var twoQuotas = Make(new BC_FulfillQuota(2));
        var shown = new List<float>();
        twoQuotas.OnNewProgress += shown.Add;

        time.timesFulfilledQuota = 1;
        Raise("OnNewQuota");
        Assert.False(twoQuotas.IsCompleted);
        time.timesFulfilledQuota = 2;
        Raise("OnNewQuota");
        // Progress is fulfilled quotas over the target of 2: one quota shows 0.5, two show 1, and
        // 1 is also when IsCompleted turns true.
        Assert.Equal(new[] { 0.5f, 1f }, shown);
        Assert.True(twoQuotas.IsCompleted);
    }

    [Fact]
    public void ApparatusesCountPerQuotaAndACompletedChallengeStaysCompleted()
    {
        var apparatuses = Make(new BC_ApparatusOverQuota());
        var completions = 0;
        apparatuses.OnCompleted += () => completions++;

        // Two apparatuses are dropped by the next quota, which leaves progress at 0.
        Collect(ItemKeys.Apparatus, 80, 2);
        Raise("OnNewQuota");
        Assert.Equal(0, apparatuses.CurrentProgress);
        Collect(ItemKeys.Apparatus, 80, 3);
        Raise("OnNewQuota");
        // After three more and another quota, one more apparatus counts as progress 1. The
        // challenge is still completed, and OnCompleted has fired exactly once.
        Collect(ItemKeys.Apparatus, 80);
        Assert.True(apparatuses.IsCompleted);
        Assert.Equal(1, apparatuses.CurrentProgress);
        Assert.Equal(1, completions);
    }

    [Fact]
    public void AnInverseTeleportOntoAPaidMoonCompletesThroughAnExitTheSameDay()
    {
        var escape = Make(new BC_InversePaid());
        var round = Thing<StartOfRound>(_ => { });
        var player = Thing<PlayerControllerB>(_ => { });
        var (inverse, back) = (Thing<ShipTeleporter>(t => t.isInverseTeleporter = true), Thing<ShipTeleporter>(_ => { }));
        var (entrance, exit) = (Thing<EntranceTeleport>(e => e.isEntranceToBuilding = true), Thing<EntranceTeleport>(_ => { }));
        void Inverse() => Raise("OnPlayerShipTeleport", player, inverse);
        void Through(EntranceTeleport door) => Raise("OnPlayerEntranceTeleport", player, door);

        // On Gordion, an inverse teleport followed by an exit does not complete.
        round.currentLevel = LethalContent.Moons[MoonKeys.Gordion].Level;
        Inverse();
        Through(exit);
        round.currentLevel = LethalContent.Moons[MoonKeys.Rend].Level;
        // On Rend, a normal ship teleport between the inverse teleport and the exit keeps the exit
        // from counting. So does an end of day in between.
        Inverse();
        Raise("OnPlayerShipTeleport", player, back);
        Through(exit);
        Inverse();
        Raise("OnEndOfDay", 0);
        Through(exit);
        Inverse();
        // Going in through an entrance does not complete, but the exit after it does, since no
        // other ship teleport or end of day came between.
        Through(entrance);
        Assert.False(escape.IsCompleted);
        Through(exit);
        Assert.True(escape.IsCompleted);
    }
}
