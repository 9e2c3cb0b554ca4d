using Conductor;
using Diomedes.Client;
using Diomedes.Client.GameMode;
using Diomedes.Client.GameMode.Bingo;
using Diomedes.Client.UI;
using Diomedes.Client.UI.Bingo;
using Diomedes.Client.UI.Settings;
using Diomedes.Shared;
using Diomedes.Shared.Data;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.GameMode.Bingo;
using Diomedes.Shared.Packets;
using GameHost;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Diomedes.Tests.Game;

// The Bingo jobs, played as the host (and captain) of a Bingo match against the conductor stand-in, with Bob's crew beside.
// Waits on the game's own clock (routing, landing, the ready delay) run its frames unpaced (EngineLoop), network waits in real time.
[Collection(GameCollection.Name)]
public class BingoTests(GameFixture game)
{
    private const int Seed = 37; // the master seed set in the match settings; its board holds the squares played here
    private static readonly UserInfo Bob = new() { Username = "Bob", UUID = Guid.NewGuid(), DiscordID = "" };

    private ConductorClient Tester => game.Conductor.Find("Tester")!;

    // Hosts a Bingo match from the Diomedes menu with the seed and starts it once Bob's crew is there: the conductor stand-in
    // moves it to PreMatch, the ship loads, the captain reports ready (5 s later), and the host is asked for the board.
    private ClientBingoGame StartBingo()
    {
        Object.FindObjectOfType<UI_MenuPortal>()?.BackToDiomedes();
        var host = Object.FindObjectOfType<UI_HostPrivateMatch>(true);
        host.gameObject.SetActive(true);
        host.SetBingo();
        host.Confirm();
        Assert.True(Host.RunUntil(() => DiomedesPlugin.CurrentMatch != null, 10));
        var match = DiomedesPlugin.CurrentMatch!;
        Object.FindObjectOfType<UI_MatchSettings>(true).TryGetSetting<int>("Main Settings", "Master Seed:\n(0 for random)", out var seed);
        seed.EditValue(Seed);
        game.Conductor.Send(Tester, new NewCrewPacket
        {
            CrewInfo = new CrewInfo { ID = 1, Name = "Crew 2", Users = [Bob], CaptainUUID = Bob.UUID, Color = DColor.FromHexCode("#3cb44b") }
        });
        Assert.True(Host.RunUntil(() => match.Crews.Count == 2, 10));
        Object.FindObjectOfType<UI_MatchLobbyHeader>().StartGame();
        Assert.True(Host.RunUntil(() => GameNetworkManager.Instance.lobbyJoinable, 10));
        EngineLoop.RunFor(5);
        var bingo = (ClientBingoGame)match.GameMode;
        Assert.True(Host.RunUntil(() => bingo.RealBoard != null, 10), "no board came");
        return bingo;
    }

    // Back to the main menu, out of the match.
    private static void Leave()
    {
        if (SceneManager.GetActiveScene().name != "MainMenu") GameNetworkManager.Instance.Disconnect();
        if (DiomedesPlugin.CurrentMatch != null) DiomedesPlugin.NetworkManager.LeaveMatch();
    }

    // Pulls the lever once it can be pulled, and plays frames until the ship has landed (or has left and the day is over).
    private static void PullLever(bool landing)
    {
        var (lever, round) = (Object.FindObjectOfType<StartMatchLever>(), StartOfRound.Instance);
        Assert.True(EngineLoop.RunUntil(() => lever.triggerScript.interactable && !round.travellingToNewLevel, 10));
        lever.LeverAnimation();
        Assert.True(EngineLoop.RunUntil(() => landing ? round.shipHasLanded : round.inShipPhase, 15));
    }

    private static int Square(ClientBingoGame bingo, string key) => Array.IndexOf(bingo.BoardData!.Squares.Cast<BingoSquare>().Select(s => s.Key).ToArray(), key);

    private int[] Reported(int from) => Tester.Received.Skip(from).OfType<BingoChallengeCompletePacket>().Select(p => (int)p.ChallengeID).ToArray();

    private static Transform[] ShownSquares()
    {
        Object.FindObjectOfType<QuickMenuManager>().OpenQuickMenu();
        return Object.FindObjectOfType<UI_BingoBoard>().transform.Find("Grid").Cast<Transform>().ToArray();
    }

    private static string Text(Transform square) => square.GetComponentInChildren<TextMeshProUGUI>().text;

    [Fact]
    public void TheHostDrawsTheBoardWithTheRequestedSeedAndSendsIt()
    {
        var from = Tester.Received.Count;
        try
        {
            StartBingo();
            string[] Keys(BingoBoard board) => board.Squares.Cast<BingoSquare>().Select(s => board.Namespaces[s.NamespaceID] + ":" + s.Key).ToArray();
            var sent = Keys(Tester.Received.Skip(from).OfType<BingoBoardPacket>().Single().Board);
            Assert.Equal(25, sent.Distinct().Count());
            Assert.Equal(Keys(new BingoBoardGenerator(new System.Random(Seed), DiomedesContent.Challenges.Values.ToList()).Generate()), sent);
        }
        finally { Leave(); }
    }

    [Fact]
    public void TheBoardIsLoggedAndShownInTheQuickMenuWithProgressAndEachCrewsCompletionsInItsColour()
    {
        var from = game.Mark();
        try
        {
            var bingo = StartBingo();
            Assert.True(game.Printed("Got bingo board!", from, 0));
            var squares = ShownSquares();
            var masked = Square(bingo, "kill_masked");
            Assert.Equal(25, squares.Length);
            Assert.Equal("Kill a Masked", Text(squares[masked]));
            Assert.Equal("Collect 3 Apparatuses in 1 Quota\n0%", Text(squares[Square(bingo, "collect_apparatus_everyday")]));

            game.Conductor.Send(Tester, new BingoChallengeCompletedPacket { ChallengeID = (byte)masked, CrewID = 1 });
            Assert.True(Host.RunUntil(() => Text(squares[masked]) == "Kill a Masked\nCompleted by Crew 2", 5));
            Assert.Equal(new Color(60 / 255f, 180 / 255f, 75 / 255f, 1f), squares[masked].GetComponent<Image>().color);
        }
        finally { Leave(); }
    }

    [Fact]
    public void ADayOnAPaidMoonCompletesTheSquaresOfWhatHappenedAndShowsProgress()
    {
        try
        {
            var bingo = StartBingo();
            var (round, rounds) = (StartOfRound.Instance, RoundManager.Instance);
            var from = Tester.Received.Count;
            var terminal = Object.FindObjectOfType<Terminal>();
            terminal.Submit("route rend");
            terminal.Submit("confirm");
            round.currentLevel.currentWeather = LevelWeatherType.Eclipsed;
            PullLever(landing: true);
            round.Teleport(inverse: true);
            round.localPlayerController.MoveTo("outside");
            rounds.SpawnEnemy("Masked");
            rounds.KillEnemy("Masked");
            Assert.True(rounds.CollectScrap("Apparatus"));
            ((JetpackItem)rounds.SpawnItemInShip("Jetpack")).ExplodeJetpackServerRpc();
            PullLever(landing: false); // the player is still outside: left behind

            var expected = new[] { "visit_rend", "land_any_eclipsed", "inverse_paid_escape", "kill_masked", "explode_jetpack", "abandoned" }
                .Select(key => Square(bingo, key)).Order();
            Assert.True(Host.RunUntil(() => Reported(from).Order().SequenceEqual(expected), 5), $"reported: {string.Join(", ", Reported(from))}");
            Assert.Equal("Collect 3 Apparatuses in 1 Quota\n33%", Text(ShownSquares()[Square(bingo, "collect_apparatus_everyday")]));
        }
        finally { Leave(); }
    }

    [Fact]
    public void OnlyTheCaptainReportsASquareAndTheCrewTheServerNamesGetsIt()
    {
        try
        {
            var bingo = StartBingo();
            var (match, rounds) = (bingo.Match, RoundManager.Instance);
            var (masked, crawler) = (Square(bingo, "kill_masked"), Square(bingo, "kill_crawler"));
            var (maskedChallenge, crawlerChallenge) = (bingo.RealBoard![masked / 5, masked % 5], bingo.RealBoard[crawler / 5, crawler % 5]);
            PullLever(landing: true);
            var from = Tester.Received.Count;

            rounds.SpawnEnemy("Masked");
            rounds.KillEnemy("Masked");
            Assert.True(Host.RunUntil(() => bingo.Completions[match.Crews[0]].Contains(maskedChallenge), 5));
            Assert.Contains(masked, Reported(from));

            game.Conductor.Send(Tester, new PlayerMovedCrewPacket { UUID = DiomedesPlugin.NetworkManager.LocalUser.UUID, CrewID = 1 });
            Assert.True(Host.RunUntil(() => !match.IsCaptain, 5));
            rounds.SpawnEnemy("Crawler");
            rounds.KillEnemy("Crawler");
            Assert.True(crawlerChallenge.IsCompleted);
            Assert.False(Host.RunUntil(() => Reported(from).Contains(crawler), 1));
            game.Conductor.Send(Tester, new BingoChallengeCompletedPacket { ChallengeID = (byte)crawler, CrewID = 1 });
            Assert.True(Host.RunUntil(() => bingo.Completions[match.Crews[1]].Contains(crawlerChallenge), 5));
            Assert.DoesNotContain(crawlerChallenge, bingo.Completions[match.Crews[0]]);
        }
        finally { Leave(); }
    }

    [Fact]
    public void GameOverShowsTheWinningCrewAndItsPlayersWithTheFiredAnimation()
    {
        var from = game.Mark();
        try
        {
            StartBingo();
            game.Conductor.Send(Tester, new GameOverPacket { BingoWinningCrew = 1 });
            Assert.True(game.Printed($"[Game over] Match winner: Crew 2{Environment.NewLine}Bob", from));
            var fired = HUDManager.Instance.playersFiredAnimator;
            Assert.True(fired.GetBool("gameOver"));
            Assert.True(EngineLoop.RunUntil(() => !fired.GetBool("gameOver"), 6));
        }
        finally { Leave(); }
    }
}
