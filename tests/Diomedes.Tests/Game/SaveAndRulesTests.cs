/*
 * Runs against the shared booted game and covers three areas: how a match's save is created,
 * cleared and pruned; how the ship and the company behave under the default match rules; and how
 * content registered by another mod through the client API ends up in hosted matches. Each test
 * hosts a match through the MatchSetup helpers and calls Leave in a finally block, so the next
 * test in the collection does not start inside a match. The third test also puts the race
 * generator back, because registering one changes a shared static.
 */
using Dawn;
using Diomedes.API;
using Diomedes.Client;
using Diomedes.Client.API;
using Diomedes.Client.GameMode;
using Diomedes.Client.GameMode.Bingo;
using Diomedes.Client.Saves;
using Diomedes.Client.Util.Extensions;
using Diomedes.Shared;
using Diomedes.Shared.GameMode.GameSettings;
using UnityEngine;
using static Diomedes.Tests.Game.MatchSetup;
using Object = UnityEngine.Object;

namespace Diomedes.Tests.Game;

[Collection(GameCollection.Name)]
public class SaveAndRulesTests(GameFixture game)
{
    [Fact]
    public void AMatchHasItsOwnSaveClearedWhenItStartsAndPrunedAfterLeaving()
    {
        var older = Enumerable.Range(1, 5).Select(DiomedesPlugin.SaveManager.GetOrCreateForMatch).ToList();
        Host(GameModeType.Race);
        var match = HostGameLobby();
        var save = match.Save;
        try
        {
            // The game's current save file is expected to be the match's own save, named from the
            // match ID, with slot number -2.
            Assert.Equal(($"DiomedesSave{match.ID}", -2), (GameNetworkManager.Instance.currentSaveFileName, GameNetworkManager.Instance.saveFileNum));
            GameNetworkManager.Instance.SaveGame(); // what an earlier day of this save left behind
            // The Dawn save and contract containers for this save name are written, so there are
            // three files on disk: both container files and the game's own save file under
            // persistentDataPath.
            var containers = new[] { DawnNetworker.CreateSaveContainer(save.Name), DawnNetworker.CreateContractContainer(save.Name) };
            foreach (var container in containers) container.Save();
            var files = containers.Select(it => it.FilePath).Append(Path.Combine(Application.persistentDataPath, save.Name)).ToList();
            Assert.All(files, file => Assert.True(File.Exists(file)));

            // Entering the game is expected to delete all three files, so the match starts without
            // leftovers from an earlier run of the same save.
            InGame();
            Assert.All(files, file => Assert.False(File.Exists(file)));
        }
        finally
        {
            Leave();
        }
        var saves = DiomedesPlugin.DiomedesDataContainer.GetOrCreateDefault<Dictionary<int, SaveMetadata>>(DiomedesKeys.SaveDatabase);
        Assert.Equal(5, saves.Count);
        // Sorted by creation time, the database is expected to hold saves 2 to 5 and then the
        // match's save. The oldest, match 1, is the one dropped.
        Assert.Equal(older.Skip(1).Append(save), saves.Values.OrderBy(it => it.Created));
    }

    [Fact]
    public void TheShipAndTheCompanyFollowTheMatchRules()
    {
        Assert.True(game.Printed("[Menu] Launching online", 0, 0)); // the launch went straight past its last question
        Host(GameModeType.Race);
        var match = HostGameLobby();
        try
        {
            var lever = Object.FindObjectOfType<StartMatchLever>();
            var from = game.Mark();
            // The lever is only animated once its trigger reports it is no longer interactable.
            // The HUD line is then expected to appear after the mark taken just before.
            Assert.True(EngineLoop.RunUntil(() => !lever.triggerScript.interactable, 5));
            lever.LeverAnimation();
            Assert.True(game.Printed("[HUD] [ Starting soon ]", from, 0));

            var round = StartOfRound.Instance;
            InGame();
            // Waits both for the race data to reach the client and for the ship to finish
            // travelling, before anything touches the round.
            Assert.True(Until(() => ((ClientRaceGame)match.GameMode).GameData != null, 10) && EngineLoop.RunUntil(() => !round.travellingToNewLevel, 10));
            Debug.Log("a vanilla log line");
            // A buying rate of 1 means full price. This matches the default company description,
            // "always buys at 100%".
            Assert.Equal(1f, round.companyBuyingRate);
            Terminal("route company");
            Terminal("confirm");
            // Routing to the company is expected to end on level 3, with the travel finished,
            // before the ship lands.
            Assert.True(EngineLoop.RunUntil(() => round.currentLevelID == 3 && !round.travellingToNewLevel, 10));
            Lever(landing: true);

            var desk = Object.FindObjectOfType<DepositItemsDesk>();
            desk.Attack();
            var gold = RoundManager.Instance.SpawnItemInShip("Gold bar").scrapValue;
            // A second player is connected and killed so that a body is among the items placed on
            // the counter. Under the default settings it sells for $0.
            round.OnClientConnect(1);
            round.allPlayerScripts[1].Die("Mauling"); // a crewmate's body lies in the ship
            desk.PlaceAllScrapOnCounter();
            desk.SellItemsOnServer();
            // The expected balance is the profit quota, not the gold bar's value.
            Assert.True(game.Printed($"[HUD] Sold Gold bar (${gold}), Body ($0): ${gold} earned. Your balance: ${TimeOfDay.Instance.profitQuota}", from, 0));
            Assert.False(game.Printed("Something reaches out", from, 0));
            // Vanilla logging is off by default, so the plain Debug.Log line written earlier must
            // not reach the log.
            Assert.False(game.Printed("a vanilla log line", from, 0));
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void AnotherModsChallengesAndGeneratorsAreUsed()
    {
        var tester = Me(game);
        Assert.Equal(new SimpleUser(tester.User!.UUID, "Tester", ""), DiomedesClientAPI.LocalUserInfo);
        var group = DiomedesClientAPI.DefineBingoChallengeGroup(NamespacedKey<ChallengeGroup>.From("othermod", "ship"), it => it.WithMaxAmount(1));
        var info = DiomedesClientAPI.DefineBingoChallenge(NamespacedKey<ChallengeInfo>.From("othermod", "sell_the_ship"), () => new SellTheShip(), it => it.AddToGroup(group));
        Assert.Same(group, DiomedesContent.ChallengeGroups[group.TypedKey]);
        Assert.Equal([group.TypedKey], info.Groups);
        // Searches seeds 1 to 100 for the first whose generated board contains the new challenge.
        // Sending that seed then puts it on the real board deterministically. First throws if no
        // seed qualifies.
        var seed = Enumerable.Range(1, 100).First(seed => new BingoBoardGenerator(new System.Random(seed), DiomedesContent.Challenges.Values.ToList())
            .Generate().Squares.Cast<Shared.GameMode.Bingo.BingoSquare>().Any(it => it.Key == "sell_the_ship"));
        var defaultRace = DiomedesClientAPI.currentRaceGenerator;
        try
        {
            var bingo = (ClientBingoGame)Host(GameModeType.Bingo).GameMode;
            game.Conductor.Send(tester, new GenerateDataRequestPacket { Seed = seed });
            Assert.True(Until(() => bingo.RealBoard?.Cast<BingoChallenge>().OfType<SellTheShip>().Any() == true, 10));
            Leave();

            DiomedesClientAPI.ReigsterRaceGenerator(NamespacedKey<IClientRaceGenerator>.From("othermod", "titan"), settings => new TitanRace(settings));
            Host(GameModeType.Race);
            // The waiter is created before the request is sent. It matches only race data in which
            // every day of every quota is on Titan with seed 4242.
            var sent = game.Conductor.WaitForAsync<RaceGameDataPacket>((_, it) => it.GameData.Quotas.All(q => q.Days.All(d => d.MoonKey == "titan" && d.Seed == 4242)));
            game.Conductor.Send(tester, new GenerateDataRequestPacket { Seed = 4242 });
            Assert.True(Until(() => sent.IsCompletedSuccessfully, 10));
        }
        finally
        {
            DiomedesClientAPI.currentRaceGenerator = defaultRace;
            Leave();
        }
    }

    /// <summary>
    /// The smallest possible challenge: it only supplies its UI name. This lets the test spot it on
    /// the board by its type.
    /// </summary>
    private sealed class SellTheShip : BingoChallenge
    {
        public override BingoUIState CreateUI() => new() { Name = "Sell the ship" };
    }

    private sealed class TitanRace(ClientRaceGenSettings settings) : IClientRaceGenerator
    {
        public NamespacedKey<IClientRaceGenerator> TypedKey { get; } = NamespacedKey<IClientRaceGenerator>.From("othermod", "titan");
        public NamespacedKey Key => TypedKey;

        public Task<RaceGameData> Generate() => Task.FromResult(new RaceGameData(Enumerable.Range(0, settings.TargetQuota)
            .Select(_ => new QuotaInfo(Enumerable.Repeat(new DayInfo(MoonKeys.Titan.ToDiomedesKey(), null!, settings.Seed), 3).ToList())).ToList()));
    }
}
