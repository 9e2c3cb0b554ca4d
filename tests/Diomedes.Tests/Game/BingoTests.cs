/*
 * Hosts a Bingo match through the in-process conductor, then checks the board the host draws and
 * sends, its display in the quick menu, which squares a played day reports, who is credited for a
 * square, and the game-over screen. Seed draws boards locally with the same generator and the
 * challenges registered now, so each test gets a board holding every square it plays. StartBingo
 * hosts with that seed, adds a second crew and waits for the board. Square turns a key into the
 * flat board index that packets carry as the challenge ID and that the shown grid uses. Each test
 * calls Leave in finally, so the next one starts at the main menu.
 */
using Diomedes.Client;
using Diomedes.Client.GameMode;
using Diomedes.Client.GameMode.Bingo;
using Diomedes.Client.UI.Bingo;
using Diomedes.Shared;
using Diomedes.Shared.GameMode.Bingo;
using Diomedes.Shared.GameMode.GameSettings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Diomedes.Tests.Game.MatchSetup;
using Object = UnityEngine.Object;

namespace Diomedes.Tests.Game;

// The Bingo jobs, played as the host (and captain) of a Bingo match against the conductor stand-in, with Bob's crew beside.
[Collection(GameCollection.Name)]
public class BingoTests(GameFixture game)
{
    // The squares played here.
    private static readonly string[] Played = ["kill_masked", "kill_crawler", "collect_apparatus_everyday", "visit_rend", "land_any_eclipsed", "inverse_paid_escape", "explode_jetpack", "abandoned"];

    // A board drawn as the host draws it, from the challenges registered now (other mods' too).
    private static BingoBoard Draw(int seed) => new BingoBoardGenerator(new System.Random(seed), DiomedesContent.Challenges.Values.ToList()).Generate();

    /// <summary>
    /// Flattens the squares in the array's enumeration order and prefixes each key with its
    /// namespace from NamespaceID, as in "diomedes:kill_masked"; tests compare these arrays element
    /// by element, so the order matters.
    /// </summary>
    private static string[] Keys(BingoBoard board) => board.Squares.Cast<BingoSquare>().Select(s => board.Namespaces[s.NamespaceID] + ":" + s.Key).ToArray();

    // The first master seed whose board holds the squares played here, and not "Land on Rend eclipsed" (the day on eclipsed Rend would
    // complete it besides); found at test time, as the challenges registered (another mod's too) change the board a seed draws.
    private static int Seed() => Enumerable.Range(1, 100000).First(seed =>
        Keys(Draw(seed)) is var keys && Played.All(key => keys.Contains("diomedes:" + key)) && !keys.Contains("diomedes:land_rend_eclipsed"));

    // Hosts a Bingo match from the Diomedes menu with that seed and starts it with Bob's crew there; the conductor stand-in asks the host
    // for the board once the match is in game.
    private ClientBingoGame StartBingo(int seed)
    {
        // The Bingo client is taken before the seed is set, so the Until checks below can read its
        // Match and RealBoard.
        var bingo = (ClientBingoGame)Host(GameModeType.Bingo).GameMode;
        // The seed must be set in the lobby before Start, because the host draws the board from it
        // when the match goes in game.
        SetSeed(seed);
        BobJoinsCrew2(game);
        // Waits until the second crew is in the client's match, so the match starts with both
        // crews.
        Assert.True(Until(() => bingo.Match.Crews.Count == 2));
        Start();
        // The board only comes once the match is in game and the host has been asked for it, hence
        // the longer wait.
        Assert.True(Until(() => bingo.RealBoard != null, 10), "no board came");
        return bingo;
    }

    /// <summary>
    /// Seed scans from 1 on each call, so every test gets the same seed while the registered
    /// challenges stay the same.
    /// </summary>
    private ClientBingoGame StartBingo() => StartBingo(Seed());

    /// <summary>
    /// Matches the key without its namespace and returns -1 when no square has it; Seed makes sure
    /// every played key is on the board.
    /// </summary>
    private static int Square(ClientBingoGame bingo, string key) => Array.IndexOf(bingo.BoardData!.Squares.Cast<BingoSquare>().Select(s => s.Key).ToArray(), key);

    /// <summary>
    /// The challenge IDs of the completion packets the player sent after the first `from` packets,
    /// in the order they were sent.
    /// </summary>
    private int[] Reported(int from) => AllSent<BingoChallengeCompletePacket>(game, from).Select(p => (int)p.ChallengeID).ToArray();

    private static Transform[] ShownSquares()
    {
        // Opens the quick menu first so the board view can be found; the children of Grid are its
        // cells, indexed the same way as Square.
        Object.FindObjectOfType<QuickMenuManager>().OpenQuickMenu();
        return Object.FindObjectOfType<UI_BingoBoard>().transform.Find("Grid").Cast<Transform>().ToArray();
    }

    private static string Text(Transform square) => square.GetComponentInChildren<TextMeshProUGUI>().text;

    [Fact]
    public void TheHostDrawsTheBoardWithTheRequestedSeedAndSendsIt()
    {
        // Counts the packets already sent, so AllSent only sees the board packet of this match.
        var from = Me(game).Received.Count;
        try
        {
            var seed = Seed();
            StartBingo(seed);
            var sent = Keys(AllSent<BingoBoardPacket>(game, from).Single().Board);
            // 25 distinct keys: no challenge was drawn twice.
            Assert.Equal(25, sent.Distinct().Count());
            // The same seed and the same registered challenges give the same board locally as the
            // one the host sent.
            Assert.Equal(Keys(Draw(seed)), sent);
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
            // Checked with a zero timeout.
            Assert.True(game.Printed("Got bingo board!", from, 0));
            var squares = ShownSquares();
            var masked = Square(bingo, "kill_masked");
            Assert.Equal(25, squares.Length);
            Assert.Equal("Kill a Masked", Text(squares[masked]));
            // A square with progress shows its percentage on a second line, 0% before anything is
            // collected.
            Assert.Equal("Collect 3 Apparatuses in 1 Quota\n0%", Text(squares[Square(bingo, "collect_apparatus_everyday")]));

            // Crew ID 1 is the second crew that BobJoinsCrew2 announced, shown as "Crew 2".
            game.Conductor.Send(Me(game), new BingoChallengeCompletedPacket { ChallengeID = (byte)masked, CrewID = 1 });
            Assert.True(Until(() => Text(squares[masked]) == "Kill a Masked\nCompleted by Crew 2"));
            // The cell takes the second crew's colour, #3cb44b, whose bytes are 0x3c=60, 0xb4=180
            // and 0x4b=75.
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
            var from = Me(game).Received.Count;
            Terminal("route rend");
            Terminal("confirm");
            // Eclipsed weather is set after routing and before landing, so the landing counts for
            // land_any_eclipsed.
            round.currentLevel.currentWeather = LevelWeatherType.Eclipsed;
            Lever(landing: true);
            // The inverse teleport on a paid moon sets up inverse_paid_escape.
            round.Teleport(inverse: true);
            round.localPlayerController.MoveTo("outside");
            rounds.SpawnEnemy("Masked");
            rounds.KillEnemy("Masked");
            // One Apparatus out of 3 shows later as 33%.
            Assert.True(rounds.CollectScrap("Apparatus"));
            ((JetpackItem)rounds.SpawnItemInShip("Jetpack")).ExplodeJetpackServerRpc();
            Lever(landing: false); // the player is still outside: left behind

            // kill_crawler is absent because no Crawler is killed. Both lists are sorted, since
            // the order of the reports is not fixed.
            var expected = new[] { "visit_rend", "land_any_eclipsed", "inverse_paid_escape", "kill_masked", "explode_jetpack", "abandoned" }
                .Select(key => Square(bingo, key)).Order();
            Assert.True(Until(() => Reported(from).Order().SequenceEqual(expected)), $"reported: {string.Join(", ", Reported(from))}");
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
            // A flat index maps to [row, column] as [i / 5, i % 5]; for example, 7 gives [1, 2].
            var (maskedChallenge, crawlerChallenge) = (bingo.RealBoard![masked / 5, masked % 5], bingo.RealBoard[crawler / 5, crawler % 5]);
            Lever(landing: true);
            var from = Me(game).Received.Count;

            rounds.SpawnEnemy("Masked");
            rounds.KillEnemy("Masked");
            // While the player is captain, a completion is credited to the player's crew,
            // Crews[0], and it is reported.
            Assert.True(Until(() => bingo.Completions[match.Crews[0]].Contains(maskedChallenge)));
            Assert.Contains(masked, Reported(from));

            // Moving the player into the second crew means the player is no longer its captain.
            game.Conductor.Send(Me(game), new PlayerMovedCrewPacket { UUID = DiomedesPlugin.NetworkManager.LocalUser.UUID, CrewID = 1 });
            Assert.True(Until(() => !match.IsCaptain));
            rounds.SpawnEnemy("Crawler");
            rounds.KillEnemy("Crawler");
            // The challenge is still marked completed locally.
            Assert.True(crawlerChallenge.IsCompleted);
            // A one-second wait that is expected to time out, because a non-captain sends no
            // report.
            Assert.False(Until(() => Reported(from).Contains(crawler), 1));
            game.Conductor.Send(Me(game), new BingoChallengeCompletedPacket { ChallengeID = (byte)crawler, CrewID = 1 });
            // The crew is credited only after the server names it, and only that crew.
            Assert.True(Until(() => bingo.Completions[match.Crews[1]].Contains(crawlerChallenge)));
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
            // BingoWinningCrew 1 is the second crew; the printed line lists its players after its
            // name.
            game.Conductor.Send(Me(game), new GameOverPacket { BingoWinningCrew = 1 });
            Assert.True(game.Printed($"[Game over] Match winner: Crew 2{Environment.NewLine}Bob", from));
            var fired = HUDManager.Instance.playersFiredAnimator;
            Assert.True(fired.GetBool("gameOver"));
            // The flag is expected to clear within 6 seconds of the game's clock once the
            // animation ends.
            Assert.True(EngineLoop.RunUntil(() => !fired.GetBool("gameOver"), 6));
        }
        finally { Leave(); }
    }
}
