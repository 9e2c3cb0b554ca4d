using Conductor;
using Dawn;
using Diomedes.Client;
using Diomedes.Client.API;
using Diomedes.Client.GameMode;
using Diomedes.Client.GameMode.Knockout;
using Diomedes.Shared;
using Diomedes.Shared.Data.Match;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.GameMode;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.GameMode.Knockout;
using Diomedes.Shared.GameMode.Race;
using Diomedes.Shared.Packets;
using GameHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Diomedes.Tests.Game;

[Collection(GameCollection.Name)]
public class KnockoutTests(GameFixture game)
{
    private ConductorClient Me => game.Conductor.Find("Tester")!;
    private static ClientKnockoutGame Knockout => (ClientKnockoutGame)DiomedesPlugin.CurrentMatch!.GameMode;

    [Fact]
    public void TheMatchHostGeneratesEachQuotaFromTheFirstSeedAndShowsAFailure()
    {
        var original = DiomedesClientAPI.currentKnockoutGenerator!;
        var moons = LethalContent.Moons.Values.ToList(); // as the plug-in's own generator, over a list the test can empty
        var seeds = new List<int>();
        DiomedesClientAPI.RegisterKnockoutGenerator(DiomedesKeys.DefaultKOClientGenerator, settings =>
        {
            seeds.Add(settings.Seed);
            return new DefaultClientKnockoutGenerator(settings, moons);
        });
        try
        {
            var sent = Me.Received.Count;
            var days = Start().QuotaData.Days.Select(day => day.MoonKey).ToList(); // back from the conductor
            Assert.Equal(days, Me.Received.Skip(sent).OfType<KnockoutNewQuotaPacket>().Single().Quota.Days.Select(day => day.MoonKey));
            Assert.Equal(3, days.Distinct().Count());

            moons.Clear();
            var from = game.Mark();
            game.Conductor.Send(Me, new GenerateDataRequestPacket { Seed = 1 });
            Assert.True(game.Printed("[HUD tip] Error!: An exception occured while trying to generate the next quota", from));
            Assert.Single(Me.Received.Skip(sent).OfType<KnockoutNewQuotaPacket>());
            Assert.Equal([game.Conductor.Matches.Single(m => m.Members.Contains(Me)).Seed], seeds);
        }
        finally
        {
            DiomedesClientAPI.currentKnockoutGenerator = original;
            Leave();
        }
    }

    [Fact]
    public void TheQuotaSetsTheDaysMoonWhichAloneCanBeRouted()
    {
        try
        {
            Terminal terminal() => Object.FindObjectOfType<Terminal>();
            var knockout = Start(untilQuota: false);
            var from = game.Mark();
            terminal().Submit("moons");
            Assert.True(game.Printed("(waiting for other crews to be ready..)", from, 0));

            Assert.True(Host.RunUntil(() => knockout.QuotaData != null, 15));
            var days = knockout.QuotaData.Days;
            var level = StartOfRound.Instance.currentLevel;
            Assert.Equal(days[0].MoonKey, level.GetDawnInfo()!.Key.Key);
            terminal().Submit("moons");
            Assert.True(game.Printed($"* Day 1 (Today): \n|   {level.PlanetName}", from, 0));
            terminal().Submit("route " + days[1].MoonKey);
            Assert.True(game.Printed("[There was no action supplied with the word.]", from, 0));
            terminal().Submit("route " + days[0].MoonKey);
            Assert.True(game.Printed($"The cost to route to {level.PlanetName} is $0.", from, 0));
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void LeaderboardsTakeTheLivesOfCrewsBelowTheSafePlacementUntilTheyAreEliminated()
    {
        try
        {
            DiomedesPlugin.NetworkManager.SendPacket(new CreatePrivateLobbyPacket { GameMode = GameModeType.Knockout });
            Assert.True(Host.RunUntil(() => DiomedesPlugin.CurrentMatch != null, 5));
            // Bob joins in a crew of his own; the host sets one life (the settings go round through the conductor)
            var bob = new UserInfo { Username = "Bob", UUID = Guid.NewGuid(), DiscordID = string.Empty };
            game.Conductor.Send(Me, new NewCrewPacket { CrewInfo = new CrewInfo { ID = 1, Name = "Bob's crew", CaptainUUID = bob.UUID, Users = [] } });
            game.Conductor.Send(Me, new PlayerJoinedPacket { UserInfo = bob, CrewID = 1 });
            using var lives = new MemoryStream();
            new KnockoutGameSettings { Lives = 1 }.AthenaWriteTo(new BinaryWriter(lives));
            DiomedesPlugin.NetworkManager.SendPacket(new NewGameSettingsPacket { Type = GameSettingsType.Knockout, Data = lives.ToArray() });
            Assert.True(Host.RunUntil(() => Knockout.GameSettings.Lives == 1 && DiomedesPlugin.CurrentMatch!.AllPlayers().Any(it => it.UUID == bob.UUID), 5));
            var knockout = Start();
            var from = game.Mark();
            Leaderboard(1, 2, (0, 300), (1, 200));
            Assert.True(game.Printed("[HUD tip] Safe!: 1st place\n0 from safe cutoff", from));
            Assert.Equal(1, knockout.Lives);

            Leaderboard(1, 2, (1, 500), (0, 120));
            Assert.True(game.Printed("[HUD tip] Lost a life!: 2nd place\n-380 from safe cutoff", from));
            Assert.True(game.Printed("[Game over] Eliminated", from));

            from = game.Mark();
            Leaderboard(1, 1, (1, 500), (0, 120));
            Assert.True(Host.RunUntil(() => knockout.AliveCrews == 1, 5));
            Assert.False(game.Printed("Lost a life!", from, 0));
            Assert.Equal(0, knockout.Lives);
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void TheMonitorsShowProfitLivesAndCrewsDone()
    {
        try
        {
            Start();
            var monitors = StartOfRound.Instance;
            Assert.Equal("AS MUCH PROFIT AS POSSIBLE", monitors.profitQuotaMonitorText.text);
            game.Conductor.Send(Me, new KnockoutNewCrewsCompletedPacket { Completed = 1, Alive = 2 });
            Assert.True(Host.RunUntil(() => monitors.deadlineMonitorText.text.EndsWith("\nLIVES: 3\n1/2 DONE"), 5));
            Leaderboard(1, 1, (0, 0));
            Assert.True(Host.RunUntil(() => monitors.deadlineMonitorText.text.EndsWith("\nLIVES: 3\n1/1 DONE"), 5));
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void TheMatchHostsLeverStartsTheDayThroughTheServerAndEjectingIsRefused()
    {
        try
        {
            Start();
            var round = StartOfRound.Instance;
            Assert.True(Host.RunUntil(() => !round.travellingToNewLevel, 10));
            var sent = Me.Received.Count;
            round.ManuallyEjectPlayersServerRpc();
            Assert.True(Host.RunUntil(() => Me.Received.Skip(sent).OfType<ManualEjectPacket>().Any(), 5));
            Assert.False(round.firingPlayersCutsceneRunning);

            Object.FindObjectOfType<StartMatchLever>().LeverAnimation();
            Assert.True(Host.RunUntil(() => !round.inShipPhase, 5));
            Assert.Single(Me.Received.Skip(sent).OfType<StartDayPacket>());
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void AtTheCompanyScrapButWeaponsIsSoldAndAtTheQuotasEndItIsCleared()
    {
        try
        {
            Start();
            var round = StartOfRound.Instance;
            Assert.True(Host.RunUntil(() => !round.travellingToNewLevel, 10));
            var shotgun = RoundManager.Instance.SpawnItemInShip("Shotgun");
            var goldBar = RoundManager.Instance.SpawnItemInShip("Gold bar");
            // the next quota, as the server hands it out, begins at the company; the day starts for every crew together
            game.Conductor.Send(Me, new KnockoutNewQuotaPacket
            {
                Quota = new QuotaInfo { Days = new[] { "gordion", "march", "rend" }.Select(moon => new DayInfo { MoonKey = moon, Seed = 1 }).ToArray() }
            });
            Assert.True(Host.RunUntil(() => round.currentLevel.levelID == 3 && !round.travellingToNewLevel, 10));
            game.Conductor.Send(Me, new StartDayPacket());
            Assert.True(Host.RunUntil(() => goldBar == null, 5));
            Assert.True(shotgun != null);
            Assert.Equal($"PROFIT: ${TimeOfDay.Instance.quotaFulfilled}", round.profitQuotaMonitorText.text);

            var bell = RoundManager.Instance.SpawnItemInShip("Brass bell");
            TimeOfDay.Instance.SetNewProfitQuota(); // the deadline is reached
            Assert.True(Host.RunUntil(() => bell == null, 5));
            Assert.True(shotgun != null);
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void TheLastCrewStandingSeesItsVictory()
    {
        try
        {
            Start();
            var from = game.Mark();
            game.Conductor.Send(Me, new GameOverPacket { KnockoutResults = new KnockoutGameResults { WinningCrew = DiomedesPlugin.CurrentMatch!.LocalUserCrew.ID } });
            Assert.True(game.Printed("[Game over] Victory! You were the last crew standing", from));
        }
        finally
        {
            Leave();
        }
    }

    // Hosts a knockout match (the menu's host panel) unless in one, and starts it (the lobby's start button): the conductor stand-in
    // takes it to PreMatch (the ship is hosted), to InGame once the crew is ready, and asks the match host for the first quota.
    private static ClientKnockoutGame Start(bool untilQuota = true)
    {
        if (DiomedesPlugin.CurrentMatch == null)
            DiomedesPlugin.NetworkManager.SendPacket(new CreatePrivateLobbyPacket { GameMode = GameModeType.Knockout });
        Assert.True(Host.RunUntil(() => DiomedesPlugin.CurrentMatch != null, 5));
        DiomedesPlugin.NetworkManager.SendPacket(new StartGamePacket());
        Assert.True(Host.RunUntil(() => untilQuota ? Knockout.QuotaData != null : Object.FindObjectOfType<Terminal>() != null, 15));
        return Knockout;
    }

    // The player leaves the ship for the main menu and the match from its lobby screen.
    private static void Leave()
    {
        if (GameNetworkManager.Instance.isHostingGame)
            GameNetworkManager.Instance.Disconnect();
        if (DiomedesPlugin.CurrentMatch != null)
            DiomedesPlugin.NetworkManager.LeaveMatch();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 5));
    }

    private void Leaderboard(int safePlacement, int remaining, params (byte Crew, int Sold)[] placements) =>
        game.Conductor.Send(Me, new KnockoutLeaderboardPacket
        {
            SafePlacement = safePlacement,
            Leaderboard = new KnockoutLeaderboard
            {
                Placements = placements.Select(it => new Placement { CrewID = it.Crew, ScrapSold = it.Sold }).ToArray(),
                RemainingCrews = remaining,
            },
        });
}
