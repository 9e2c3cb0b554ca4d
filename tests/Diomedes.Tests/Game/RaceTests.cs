/*
 * Tests Race mode end to end: the host builds the quota schedule from the match seed and sends it,
 * and the received schedule steers the ship's moon, seed and terminal routes. Further tests cover
 * day and quota reports to the conductor, selling at the deadline, checkpoints in chat, and the
 * end screen. `Generate` and `Seed` reproduce the default generator's schedule for comparison.
 * `StartRace` and `Scrap` are internal so other test classes can set up a running race the same
 * way. Each test hosts through `Host`/`StartRace` and always ends with `Leave` in finally.
 */
using Dawn;
using Diomedes.Client;
using Diomedes.Client.API;
using Diomedes.Client.GameMode;
using Diomedes.Client.GameMode.Race;
using Diomedes.Shared;
using Diomedes.Shared.GameMode;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.GameMode.Race;
using static Diomedes.Tests.Game.MatchSetup;
using ApiRaceGameData = Diomedes.API.RaceGameData;
using Object = UnityEngine.Object;

namespace Diomedes.Tests.Game;

[Collection(GameCollection.Name)]
public class RaceTests(GameFixture game)
{
    /// <summary>A master seed whose first day is where the ship starts (Experimentation).</summary>
    internal static int Seed => Enumerable.Range(1, 100).First(seed => Generate(seed).Quotas[0].Days[0].MoonKey.Key == "experimentation");

    internal static ApiRaceGameData Generate(int seed, bool dine = false, int target = 3, bool duplicates = false) =>
        new DefaultClientRaceGenerator(new(seed, dine, target, duplicates, false), LethalContent.Moons.Values.ToList()).Generate().Result;

    /// <summary>Hosts a Race match with <see cref="Seed"/> and starts it; returns once its schedule came back from the conductor (when one is sent).</summary>
    internal static ClientRaceGame StartRace(bool schedule = true)
    {
        // The hosted match's game mode is cast to the Race client type, so the mode must be Race.
        var race = (ClientRaceGame)Host(GameModeType.Race).GameMode;
        // The seed is set before `Start` so the schedule is generated from it.
        SetSeed(Seed);
        Start();
        // When no schedule is expected, such as when a generator fails, the wait is skipped.
        Assert.True(!schedule || Until(() => race.GameData != null, 10), "no schedule came");
        return race;
    }

    internal static GrabbableObject Scrap(string name, int value)
    {
        // The returned item lets tests see whether it was sold; Unity's `== null` turns true once
        // the object is destroyed.
        var item = RoundManager.Instance.SpawnItemInShip(name);
        item.SetScrapValue(value);
        return item;
    }

    [Fact]
    public void TheHostGeneratesTheScheduleFromTheMatchSeedAndSendsIt()
    {
        var from = Me(game).Received.Count;
        try
        {
            StartRace();
            // Exactly one schedule packet is sent.
            var sent = Assert.Single(AllSent<RaceGameDataPacket>(game, from)).GameData;
            // Compares each quota's days by moon key and day seed; the generated key is a
            // namespaced key, while the sent one is its string.
            Assert.Equal(Generate(Seed).Quotas.Select(q => q.Days.Select(d => (d.MoonKey.Key, d.Seed))),
                sent.Quotas.Select(q => q.Days.Select(d => (d.MoonKey, d.Seed))));
        }
        finally { Leave(); }
    }

    [Fact]
    public void AGeneratorThatFailsShowsTheErrorTipAndSendsNothing()
    {
        // The registered generator is global, so the old one is kept and restored in finally.
        var (original, sent) = (DiomedesClientAPI.currentRaceGenerator, Me(game).Received.Count);
        void Use(Func<ApiRaceGameData> generate) =>
            DiomedesClientAPI.ReigsterRaceGenerator(DiomedesKeys.DefaultRaceClientGenerator, _ => new Generator(generate));
        try
        {
            // A schedule with no quotas is treated as a failure and shows the error tip.
            Use(() => new ApiRaceGameData([]));
            var from = game.Mark();
            StartRace(schedule: false);
            Assert.True(game.Printed("[HUD tip] Error!: An exception occured while trying to generate the next quota", from));

            Use(() => throw new InvalidOperationException("broken"));
            from = game.Mark();
            // The conductor's request for new data runs the throwing generator again.
            game.Conductor.Send(Me(game), new GenerateDataRequestPacket { Seed = 7 });
            Assert.True(game.Printed("[HUD tip] Error!", from));
            // Neither failure sent a schedule.
            Assert.Empty(AllSent<RaceGameDataPacket>(game, sent));
            Assert.Contains("(waiting to recieve the moon schedule)", Terminal("moons"));
        }
        finally
        {
            DiomedesClientAPI.currentRaceGenerator = original;
            Leave();
        }
    }

    [Fact]
    public void TheReceivedScheduleSetsTheDayAndOnlyItsMoonAndTheCompanyCanBeRoutedToForFree()
    {
        try
        {
            StartRace();
            var days = new[] { ("titan", 42), ("rend", 43), ("dine", 44) }.Select(d => new DayInfo { MoonKey = d.Item1, Seed = d.Item2 }).ToArray();
            game.Conductor.Send(Me(game), new RaceGameDataPacket { GameData = new RaceGameData { Quotas = [new QuotaInfo { Days = days }] } });
            // The first day's moon (titan) and its seed 42 are applied to the ship.
            Assert.True(Until(() => StartOfRound.Instance.currentLevel.PlanetName == "8 Titan"));
            Assert.Equal(42, StartOfRound.Instance.overrideSeedNumber);

            var moons = Terminal("moons");
            Assert.Contains("* The Company building   //   Buying at 100%.", moons);
            // Only days 1 and 2 are checked; "dine" is day 3.
            Assert.Contains("* Day 1 (Today): \n|   8 Titan (S+)\n|   Forecast: None\n\n* Day 2: \n|   85 Rend (A)", moons);
            Assert.Contains("The cost to route to 8 Titan is $0.", Terminal("route titan"));
            Assert.Contains("The cost to route to 71 Gordion is $0.", Terminal("route company"));
            // A moon from a later day cannot be routed to at all.
            Assert.Equal("[There was no action supplied with the word.]\n", Terminal("route rend"));
        }
        finally { Leave(); }
    }

    [Fact]
    public void EachDayIsReportedAndAMissedDeadlineRestartsTheQuotaWithTheFormulasCredits()
    {
        var from = Me(game).Received.Count;
        try
        {
            var race = StartRace();
            Lever(landing: true);
            RoundManager.Instance.CollectAllScrap();
            Lever(landing: false);
            Sent<DayCompletedPacket>(game, from);
            // The report names quota 1, day 1.
            Assert.True(AllSent<DayCompletedPacket>(game, from).Single().Results is { Quota: 1, Day: 1 });
            // After the first day, the ship is set to the schedule's second day, moon and seed.
            var day2 = race.GameData!.Quotas[0].Days[1];
            Assert.Equal(day2.MoonKey, StartOfRound.Instance.currentLevel.GetDawnInfo()!.Key.Key);
            Assert.Equal(day2.Seed, StartOfRound.Instance.overrideSeedNumber);

            // The second quota's deadline comes with nothing sold; the host ends that day.
            var time = TimeOfDay.Instance;
            (time.timesFulfilledQuota, time.timeUntilDeadline) = (1, 0);
            time.UpdateProfitQuotaCurrentTime();
            StartOfRound.Instance.StartCoroutine(StartOfRound.Instance.EndOfGame());
            Assert.True(Until(() => time.daysUntilDeadline == 3)); // in real time: a quota reported meanwhile would reach the conductor
            Assert.False(HUDManager.Instance.playersFiredAnimator.GetBool("gameOver"));
            // The quota is restarted rather than failed: fulfilled count stays 1, and credits are
            // reset to 400.
            Assert.Equal((1, 400), (time.timesFulfilledQuota, Object.FindObjectOfType<Terminal>().groupCredits));
            Assert.Equal("QUOTA 2/3\nDEADLINE:\n3 DAYS", StartOfRound.Instance.deadlineMonitorText.text);
            Assert.Empty(AllSent<QuotaCompletedPacket>(game, from));
        }
        finally { Leave(); }
    }

    [Fact]
    public void LandingAtTheCompanyOnTheDeadlineSellsJustTheQuotaAndEndsIt()
    {
        var from = Me(game).Received.Count;
        try
        {
            StartRace();
            TimeOfDay.Instance.timeUntilDeadline = 0;
            TimeOfDay.Instance.UpdateProfitQuotaCurrentTime();
            StartOfRound.Instance.ChangeLevel(3);
            // Four scraps worth 100, 50, 40 and 200.
            var (gold, duck, register, shotgun) = (Scrap("Gold bar", 100), Scrap("Rubber Ducky", 50), Scrap("Cash register", 40), Scrap("Shotgun", 200));

            Lever(landing: true);
            Assert.Equal(130, Object.FindObjectOfType<Terminal>().groupCredits);
            // Landing sold the gold bar and the duck, while the register and shotgun remain.
            Assert.True(gold == null && duck == null && register != null && shotgun != null);

            Lever(landing: false);
            Assert.True(Until(() => AllSent<QuotaCompletedPacket>(game, from).Any() && register == null));
            // The quota report shows 130 sold and passed; the shotgun is never sold.
            Assert.True(AllSent<QuotaCompletedPacket>(game, from).Single().Results is { ScrapSold: 130, Passed: true });
            Assert.True(shotgun != null);
            // The deadline moved the race on to quota 2.
            Assert.StartsWith("QUOTA 2/3\n", StartOfRound.Instance.deadlineMonitorText.text);
        }
        finally { Leave(); }
    }

    [Fact]
    public void CheckpointsArePostedInTheMatchChat()
    {
        try
        {
            var match = Host(GameModeType.Race);
            foreach (var (type, quota, day) in new[] { (RaceCheckpointType.Day, 2, 3), (RaceCheckpointType.Quota, 2, 0), (RaceCheckpointType.Game, 0, 0) })
                game.Conductor.Send(Me(game), new RaceCheckpointCompletedPacket { Type = type, CrewID = 0, Quota = quota, Day = day, Placement = 1 });

            Assert.True(Until(() => match.MatchChat.Count() == 3));
            // Crew ID 0 is shown as "Crew 1"; day checkpoints read Q{quota}D{day}, and placement 1
            // reads "1st".
            Assert.Equal(["Crew 1 has completed Q2D3", "Crew 1 has completed Quota 2", "Crew 1 has completed the race in 1st"], match.MatchChat.Select(m => m.Message));
        }
        finally { Leave(); }
    }

    [Fact]
    public void TheWinningCrewIsShownOnTheEndScreenAsThePlayersAreFired()
    {
        try
        {
            StartRace();
            BobJoinsCrew2(game);
            var from = game.Mark();
            game.Conductor.Send(Me(game), new GameOverPacket { RaceResults = new RaceGameResults { CrewPlacements = [1, 0] } });

            // With placements [1, 0], the winner printed is Crew 2 (ID 1) with its member Bob.
            Assert.True(game.Printed("[Game over] Match winner: Crew 2\nBob\n", from));
            Assert.True(HUDManager.Instance.playersFiredAnimator.GetBool("gameOver"));
        }
        finally { Leave(); }
    }

    /// <summary>
    /// Test double for the client race generator under the default key. `generate()` runs before
    /// `Task.FromResult`, so a throwing function throws from `Generate` itself rather than
    /// returning a faulted task.
    /// </summary>
    private sealed class Generator(Func<ApiRaceGameData> generate) : IClientRaceGenerator
    {
        public NamespacedKey<IClientRaceGenerator> TypedKey => DiomedesKeys.DefaultRaceClientGenerator;
        public NamespacedKey Key => TypedKey;
        public Task<ApiRaceGameData> Generate() => Task.FromResult(generate());
    }
}
