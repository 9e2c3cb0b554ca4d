using Conductor;
using Dawn;
using Diomedes.Client;
using Diomedes.Client.API;
using Diomedes.Client.GameMode;
using Diomedes.Client.GameMode.Race;
using Diomedes.Client.UI;
using Diomedes.Shared;
using Diomedes.Shared.Data.Match;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.GameMode;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.GameMode.Race;
using Diomedes.Shared.Packets;
using GameHost;
using UnityEngine.SceneManagement;
using ApiRaceGameData = Diomedes.API.RaceGameData;
using Object = UnityEngine.Object;

namespace Diomedes.Tests.Game;

[Collection(GameCollection.Name)]
public class RaceTests(GameFixture game)
{
    [Fact]
    public void TheHostGeneratesTheScheduleFromTheMatchSeedAndSendsIt()
    {
        using var race = new RaceMatch(game);
        race.Start();

        var sent = Assert.Single(race.Sent<RaceGameDataPacket>()).GameData;
        Assert.Equal(RaceMatch.Generate(race.Seed).Quotas.Select(q => q.Days.Select(d => (d.MoonKey.Key, d.Seed))),
            sent.Quotas.Select(q => q.Days.Select(d => (d.MoonKey, d.Seed))));
    }

    [Fact]
    public void AGeneratorThatFailsShowsTheErrorTipAndSendsNothing()
    {
        var original = DiomedesClientAPI.currentRaceGenerator;
        void Use(Func<ApiRaceGameData> generate) =>
            DiomedesClientAPI.ReigsterRaceGenerator(DiomedesKeys.DefaultRaceClientGenerator, _ => new Generator(generate));
        try
        {
            Use(() => new ApiRaceGameData([]));
            using var race = new RaceMatch(game);
            var from = game.Mark();
            race.Start(schedule: false);
            Assert.True(game.Printed("[HUD tip] Error!: An exception occured while trying to generate the next quota", from));

            Use(() => throw new InvalidOperationException("broken"));
            from = game.Mark();
            game.Conductor.Send(race.Client, new GenerateDataRequestPacket { Seed = 7 });
            Assert.True(game.Printed("[HUD tip] Error!", from));
            Assert.Empty(race.Sent<RaceGameDataPacket>());
            Assert.Contains("(waiting to recieve the moon schedule)", RaceMatch.Terminal("moons"));
        }
        finally
        {
            DiomedesClientAPI.currentRaceGenerator = original;
        }
    }

    [Fact]
    public void TheReceivedScheduleSetsTheDayAndOnlyItsMoonAndTheCompanyCanBeRoutedToForFree()
    {
        using var race = new RaceMatch(game);
        race.Start();
        var days = new[] { ("titan", 42), ("rend", 43), ("dine", 44) }.Select(d => new DayInfo { MoonKey = d.Item1, Seed = d.Item2 }).ToArray();
        game.Conductor.Send(race.Client, new RaceGameDataPacket { GameData = new RaceGameData { Quotas = [new QuotaInfo { Days = days }] } });
        Assert.True(Host.RunUntil(() => StartOfRound.Instance.currentLevel.PlanetName == "8 Titan", 5));
        Assert.Equal(42, StartOfRound.Instance.overrideSeedNumber);

        var moons = RaceMatch.Terminal("moons");
        Assert.Contains("* The Company building   //   Buying at 100%.", moons);
        Assert.Contains("* Day 1 (Today): \n|   8 Titan (S+)\n|   Forecast: None\n\n* Day 2: \n|   85 Rend (A)", moons);
        Assert.Contains("The cost to route to 8 Titan is $0.", RaceMatch.Terminal("route titan"));
        Assert.Contains("The cost to route to 71 Gordion is $0.", RaceMatch.Terminal("route company"));
        Assert.Equal("[There was no action supplied with the word.]\n", RaceMatch.Terminal("route rend"));
    }

    [Fact]
    public void EachDayIsReportedAndAMissedDeadlineRestartsTheQuotaWithTheFormulasCredits()
    {
        using var race = new RaceMatch(game);
        race.Start();
        race.Lever(landed: true);
        RoundManager.Instance.CollectAllScrap();
        race.Lever(landed: false);
        Assert.True(Host.RunUntil(() => race.Sent<DayCompletedPacket>().Any(), 10));
        Assert.True(race.Sent<DayCompletedPacket>().Single().Results is { Quota: 1, Day: 1 });
        var day2 = race.Game.GameData!.Quotas[0].Days[1];
        Assert.Equal(day2.MoonKey, StartOfRound.Instance.currentLevel.GetDawnInfo()!.Key.Key);
        Assert.Equal(day2.Seed, StartOfRound.Instance.overrideSeedNumber);

        // The second quota's deadline comes with nothing sold; the host ends that day.
        var time = TimeOfDay.Instance;
        (time.timesFulfilledQuota, time.timeUntilDeadline) = (1, 0);
        time.UpdateProfitQuotaCurrentTime();
        StartOfRound.Instance.StartCoroutine(StartOfRound.Instance.EndOfGame());
        Assert.True(Host.RunUntil(() => time.daysUntilDeadline == 3, 5));
        Assert.False(HUDManager.Instance.playersFiredAnimator.GetBool("gameOver"));
        Assert.Equal((1, 400), (time.timesFulfilledQuota, Object.FindObjectOfType<Terminal>().groupCredits));
        Assert.Equal("QUOTA 2/3\nDEADLINE:\n3 DAYS", StartOfRound.Instance.deadlineMonitorText.text);
        Assert.Empty(race.Sent<QuotaCompletedPacket>());
    }

    [Fact]
    public void LandingAtTheCompanyOnTheDeadlineSellsJustTheQuotaAndEndsIt()
    {
        using var race = new RaceMatch(game);
        race.Start();
        TimeOfDay.Instance.timeUntilDeadline = 0;
        TimeOfDay.Instance.UpdateProfitQuotaCurrentTime();
        StartOfRound.Instance.ChangeLevel(3);
        var (gold, duck, register, shotgun) = (RaceMatch.Scrap("Gold bar", 100), RaceMatch.Scrap("Rubber Ducky", 50),
            RaceMatch.Scrap("Cash register", 40), RaceMatch.Scrap("Shotgun", 200));

        race.Lever(landed: true);
        Assert.Equal(130, Object.FindObjectOfType<Terminal>().groupCredits);
        Assert.True(gold == null && duck == null && register != null && shotgun != null);

        race.Lever(landed: false);
        Assert.True(Host.RunUntil(() => race.Sent<QuotaCompletedPacket>().Any() && register == null, 10));
        Assert.True(race.Sent<QuotaCompletedPacket>().Single().Results is { ScrapSold: 130, Passed: true });
        Assert.True(shotgun != null);
        Assert.StartsWith("QUOTA 2/3\n", StartOfRound.Instance.deadlineMonitorText.text);
    }

    [Fact]
    public void CheckpointsArePostedInTheMatchChat()
    {
        using var race = new RaceMatch(game);
        foreach (var (type, quota, day) in new[] { (RaceCheckpointType.Day, 2, 3), (RaceCheckpointType.Quota, 2, 0), (RaceCheckpointType.Game, 0, 0) })
            game.Conductor.Send(race.Client, new RaceCheckpointCompletedPacket { Type = type, CrewID = 0, Quota = quota, Day = day, Placement = 1 });

        Assert.True(Host.RunUntil(() => race.Game.Match.MatchChat.Count() == 3, 5));
        Assert.Equal(["Crew 1 has completed Q2D3", "Crew 1 has completed Quota 2", "Crew 1 has completed the race in 1st"],
            race.Game.Match.MatchChat.Select(m => m.Message));
    }

    [Fact]
    public void TheWinningCrewIsShownOnTheEndScreenAsThePlayersAreFired()
    {
        using var race = new RaceMatch(game);
        race.Start();
        var bob = new UserInfo { Username = "Bob", UUID = Guid.NewGuid(), DiscordID = "" };
        game.Conductor.Send(race.Client, new NewCrewPacket { CrewInfo = new() { ID = 1, Name = "Crew 2", CaptainUUID = bob.UUID } });
        game.Conductor.Send(race.Client, new PlayerJoinedPacket { UserInfo = bob, CrewID = 1 });
        var from = game.Mark();
        game.Conductor.Send(race.Client, new GameOverPacket { RaceResults = new RaceGameResults { CrewPlacements = [1, 0] } });

        Assert.True(game.Printed("[Game over] Match winner: Crew 2\nBob\n", from));
        Assert.True(HUDManager.Instance.playersFiredAnimator.GetBool("gameOver"));
    }

    private sealed class Generator(Func<ApiRaceGameData> generate) : IClientRaceGenerator
    {
        public NamespacedKey<IClientRaceGenerator> TypedKey => DiomedesKeys.DefaultRaceClientGenerator;
        public NamespacedKey Key => TypedKey;
        public Task<ApiRaceGameData> Generate() => Task.FromResult(generate());
    }
}

/// <summary>A Race match that "Tester" hosts from the Diomedes menu; disposing it leaves the match and the game lobby.</summary>
internal sealed class RaceMatch : IDisposable
{
    private readonly int _mark;

    public ConductorClient Client { get; }
    public ClientRaceGame Game { get; }
    public int Seed { get; private set; }

    public RaceMatch(GameFixture game)
    {
        Client = game.Conductor.Find("Tester")!;
        _mark = Client.Received.Count;
        Object.FindObjectOfType<UI_MenuPortal>()?.BackToDiomedes();
        DiomedesPlugin.NetworkManager.SendPacket(new CreatePrivateLobbyPacket { GameMode = GameModeType.Race });
        Assert.True(Host.RunUntil(() => DiomedesPlugin.CurrentMatch != null, 5), "the match was not joined");
        Game = (ClientRaceGame)DiomedesPlugin.CurrentMatch!.GameMode;
    }

    /// <summary>Sets a master seed whose first day is where the ship starts (Experimentation) and presses Start Game.</summary>
    public void Start(bool schedule = true)
    {
        Seed = Enumerable.Range(1, 100).First(seed => Generate(seed).Quotas[0].Days[0].MoonKey.Key == "experimentation");
        DiomedesPlugin.NetworkManager.SendPacket(new UpdateSeedPacket { NewSeed = Seed });
        Object.FindObjectOfType<UI_MatchLobbyHeader>().StartGame();
        Assert.True(Host.RunUntil(() => Game.Match.CurrentState == MatchState.InGame && (!schedule || Game.GameData != null), 20),
            "the match did not start");
    }

    /// <summary>The packets the player sent since the match was made.</summary>
    public IEnumerable<T> Sent<T>() => Client.Received.Skip(_mark).OfType<T>();

    public void Lever(bool landed)
    {
        Object.FindObjectOfType<StartMatchLever>().LeverAnimation();
        Assert.True(Host.RunUntil(() => StartOfRound.Instance.shipHasLanded == landed, 5));
    }

    public static GrabbableObject Scrap(string name, int value)
    {
        var item = RoundManager.Instance.SpawnItemInShip(name);
        item.SetScrapValue(value);
        return item;
    }

    public static string Terminal(string sentence)
    {
        var terminal = Object.FindObjectOfType<global::Terminal>();
        terminal.Submit(sentence);
        return terminal.currentText;
    }

    public static ApiRaceGameData Generate(int seed, bool dine = false, int target = 3, bool duplicates = false) =>
        new DefaultClientRaceGenerator(new(seed, dine, target, duplicates, false), LethalContent.Moons.Values.ToList()).Generate().Result;

    public void Dispose()
    {
        if (DiomedesPlugin.CurrentMatch != null)
            DiomedesPlugin.NetworkManager.LeaveMatch();
        if (SceneManager.GetActiveScene().name != "MainMenu")
            GameNetworkManager.Instance.Disconnect();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && Client.Match == null, 10), "the match was not left");
    }
}
