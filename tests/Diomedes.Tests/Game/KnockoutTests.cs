/*
 * Plays Knockout matches as host against the conductor. The tests check where quotas come from,
 * routing to the day's moon, lives lost and elimination from leaderboards, the ship monitors, the
 * lever and ejecting, selling at the company, and the victory message. WithQuota waits for the
 * first quota, which the host generates and which comes back through the conductor. Leaderboard
 * builds a leaderboard packet from (crew, scrap sold) pairs and sends it to the player. Every test
 * ends in Leave. The generator test also restores the previously registered generator in finally,
 * so the tests after it run with the plug-in's own.
 */
using Dawn;
using Diomedes.Client;
using Diomedes.Client.API;
using Diomedes.Client.GameMode;
using Diomedes.Client.GameMode.Knockout;
using Diomedes.Client.Match;
using Diomedes.Shared;
using Diomedes.Shared.GameMode;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.GameMode.Knockout;
using Diomedes.Shared.GameMode.Race;
using UnityEngine;
using static Diomedes.Tests.Game.MatchSetup;
using Object = UnityEngine.Object;

namespace Diomedes.Tests.Game;

[Collection(GameCollection.Name)]
public class KnockoutTests(GameFixture game)
{
    [Fact]
    public void TheMatchHostGeneratesEachQuotaFromTheFirstSeedAndShowsAFailure()
    {
        // Kept so finally can put back the generator that was registered before this test replaced
        // it.
        var original = DiomedesClientAPI.currentKnockoutGenerator!;
        var moons = LethalContent.Moons.Values.ToList(); // as the plug-in's own generator, over a list the test can empty
        var seeds = new List<int>();
        // Registering under the default key takes the place of the plug-in's generator; the
        // factory records each seed it is created with.
        DiomedesClientAPI.RegisterKnockoutGenerator(DiomedesKeys.DefaultKOClientGenerator, settings =>
        {
            seeds.Add(settings.Seed);
            return new DefaultClientKnockoutGenerator(settings, moons);
        });
        try
        {
            var sent = Me(game).Received.Count;
            // The quota the client holds is the one that came back from the conductor; it must
            // equal the one the player sent.
            var days = WithQuota(HostInGame(GameModeType.Knockout)).QuotaData.Days.Select(day => day.MoonKey).ToList(); // back from the conductor
            Assert.Equal(days, AllSent<KnockoutNewQuotaPacket>(game, sent).Single().Quota.Days.Select(day => day.MoonKey));
            // The first quota spreads its days over 3 distinct moons.
            Assert.Equal(3, days.Distinct().Count());

            // The generator keeps this list, so emptying it leaves no moons for the next quota,
            // and the error tip is expected.
            moons.Clear();
            var from = game.Mark();
            game.Conductor.Send(Me(game), new GenerateDataRequestPacket { Seed = 1 });
            Assert.True(game.Printed("[HUD tip] Error!: An exception occured while trying to generate the next quota", from));
            // Still a single quota packet: the failed generation sent nothing.
            Assert.Single(AllSent<KnockoutNewQuotaPacket>(game, sent));
            // The factory ran exactly once, with the match's seed as the conductor holds it; the
            // later request with seed 1 made no new generator.
            Assert.Equal([game.Conductor.Matches.Single(m => m.Members.Contains(Me(game))).Seed], seeds);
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
            Host(GameModeType.Knockout);
            // Stops at the game lobby before the match is in game, so the terminal shows the
            // waiting text.
            HostGameLobby();
            var from = game.Mark();
            Terminal("moons");
            Assert.True(game.Printed("(waiting for other crews to be ready..)", from, 0));

            var knockout = WithQuota(InGame());
            var days = knockout.QuotaData.Days;
            var level = StartOfRound.Instance.currentLevel;
            // The ship's current level is the first day's moon, matched by its Dawn key.
            Assert.Equal(days[0].MoonKey, level.GetDawnInfo()!.Key.Key);
            Terminal("moons");
            Assert.True(game.Printed($"* Day 1 (Today): \n|   {level.PlanetName}", from, 0));
            Terminal("route " + days[1].MoonKey);
            // Routing to any other day's moon is refused.
            Assert.True(game.Printed("[There was no action supplied with the word.]", from, 0));
            Terminal("route " + days[0].MoonKey);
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
            var knockout = (ClientKnockoutGame)Host(GameModeType.Knockout).GameMode;
            // Bob joins in a crew of his own; the host sets one life
            BobJoinsCrew2(game);
            Setting("Knockout Settings", "Lives", 1);
            // Waits until the one-life setting and the second crew's player have both reached the
            // client.
            Assert.True(Until(() => knockout.GameSettings.Lives == 1 && knockout.Match.AllPlayers().Any(it => it.UUID == Bob.UUID)));
            WithQuota(Start());
            var from = game.Mark();
            // Safe placement 1 with 2 crews left: the player's crew (ID 0) sold 300 and is first,
            // so it is safe, 0 from the cutoff.
            Leaderboard(1, 2, (0, 300), (1, 200));
            Assert.True(game.Printed("[HUD tip] Safe!: 1st place\n0 from safe cutoff", from));
            Assert.Equal(1, knockout.Lives);

            // Now crew 1 sold 500 and the player's crew 120, so it is second and 120 - 500 = -380
            // from the cutoff; losing its only life eliminates it.
            Leaderboard(1, 2, (1, 500), (0, 120));
            Assert.True(game.Printed("[HUD tip] Lost a life!: 2nd place\n-380 from safe cutoff", from));
            Assert.True(game.Printed("[Game over] Eliminated", from));

            from = game.Mark();
            // The same leaderboard with one crew left updates AliveCrews without another life
            // lost, and Lives stays 0.
            Leaderboard(1, 1, (1, 500), (0, 120));
            Assert.True(Until(() => knockout.AliveCrews == 1));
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
            WithQuota(HostInGame(GameModeType.Knockout));
            var monitors = StartOfRound.Instance;
            Assert.Equal("AS MUCH PROFIT AS POSSIBLE", monitors.profitQuotaMonitorText.text);
            // 1 of 2 alive crews done; 3 lives is the default setting.
            game.Conductor.Send(Me(game), new KnockoutNewCrewsCompletedPacket { Completed = 1, Alive = 2 });
            Assert.True(Until(() => monitors.deadlineMonitorText.text.EndsWith("\nLIVES: 3\n1/2 DONE")));
            // A leaderboard with 1 remaining crew changes the count to 1/1.
            Leaderboard(1, 1, (0, 0));
            Assert.True(Until(() => monitors.deadlineMonitorText.text.EndsWith("\nLIVES: 3\n1/1 DONE")));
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
            WithQuota(HostInGame(GameModeType.Knockout));
            var round = StartOfRound.Instance;
            Assert.True(EngineLoop.RunUntil(() => !round.travellingToNewLevel, 10));
            var sent = Me(game).Received.Count;
            // Ejecting only sends a ManualEjectPacket, and the firing cutscene does not start.
            round.ManuallyEjectPlayersServerRpc();
            Sent<ManualEjectPacket>(game, sent);
            Assert.False(round.firingPlayersCutsceneRunning);

            // The lever starts the day through a StartDayPacket, sent once.
            Object.FindObjectOfType<StartMatchLever>().LeverAnimation();
            Assert.True(Until(() => !round.inShipPhase));
            Assert.Single(AllSent<StartDayPacket>(game, sent));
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
            WithQuota(HostInGame(GameModeType.Knockout));
            var round = StartOfRound.Instance;
            Assert.True(EngineLoop.RunUntil(() => !round.travellingToNewLevel, 10));
            // A weapon and a scrap item lie in the ship before the company day.
            var shotgun = RoundManager.Instance.SpawnItemInShip("Shotgun");
            var goldBar = RoundManager.Instance.SpawnItemInShip("Gold bar");
            // the next quota, as the server hands it out, begins at the company; the day starts for every crew together
            game.Conductor.Send(Me(game), new KnockoutNewQuotaPacket
            {
                Quota = new QuotaInfo { Days = new[] { "gordion", "march", "rend" }.Select(moon => new DayInfo { MoonKey = moon, Seed = 1 }).ToArray() }
            });
            // Waits for the level to switch and the ship to arrive before the server starts the
            // day.
            Assert.True(Until(() => round.currentLevel.levelID == 3) && EngineLoop.RunUntil(() => !round.travellingToNewLevel, 10));
            game.Conductor.Send(Me(game), new StartDayPacket());
            // At the company the gold bar is sold and destroyed, while the shotgun stays.
            Assert.True(Until(() => !round.inShipPhase) && EngineLoop.RunUntil(() => goldBar == null, 5));
            Assert.True(shotgun != null);
            Assert.Equal($"PROFIT: ${TimeOfDay.Instance.quotaFulfilled}", round.profitQuotaMonitorText.text);

            var bell = RoundManager.Instance.SpawnItemInShip("Brass bell");
            // A new profit quota stands in for the deadline: the bell left in the ship is cleared,
            // and the weapon stays again.
            TimeOfDay.Instance.SetNewProfitQuota(); // the deadline is reached
            Assert.True(EngineLoop.RunUntil(() => bell == null, 5));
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
            WithQuota(HostInGame(GameModeType.Knockout));
            var from = game.Mark();
            // The winning crew is the player's own crew, which gives the victory message.
            game.Conductor.Send(Me(game), new GameOverPacket { KnockoutResults = new KnockoutGameResults { WinningCrew = DiomedesPlugin.CurrentMatch!.LocalUserCrew.ID } });
            Assert.True(game.Printed("[Game over] Victory! You were the last crew standing", from));
        }
        finally
        {
            Leave();
        }
    }

    // The match host is asked for the first quota once the match is in game; returns once it came back from the conductor.
    private static ClientKnockoutGame WithQuota(ClientMatch match)
    {
        var knockout = (ClientKnockoutGame)match.GameMode;
        // Generating the quota goes through the conductor, so this wait is up to 10 seconds.
        Assert.True(Until(() => knockout.QuotaData != null, 10), "no quota");
        return knockout;
    }

    private void Leaderboard(int safePlacement, int remaining, params (byte Crew, int Sold)[] placements) =>
        game.Conductor.Send(Me(game), new KnockoutLeaderboardPacket
        {
            SafePlacement = safePlacement,
            Leaderboard = new KnockoutLeaderboard
            {
                Placements = placements.Select(it => new Placement { CrewID = it.Crew, ScrapSold = it.Sold }).ToArray(),
                RemainingCrews = remaining,
            },
        });
}
