using Dawn;
using Diomedes.API;
using Diomedes.Client;
using Diomedes.Client.API;
using Diomedes.Client.GameMode;
using Diomedes.Client.GameMode.Bingo;
using Diomedes.Client.Match;
using Diomedes.Client.Saves;
using Diomedes.Client.UI;
using Diomedes.Client.Util.Extensions;
using Diomedes.Shared;
using Diomedes.Shared.Data.Match;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.Packets;
using GameHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Diomedes.Tests.Game;

[Collection(GameCollection.Name)]
public class SaveAndRulesTests(GameFixture game)
{
    [Fact]
    public void AMatchHasItsOwnSaveClearedWhenItStartsAndPrunedAfterLeaving()
    {
        var older = Enumerable.Range(1, 5).Select(DiomedesPlugin.SaveManager.GetOrCreateForMatch).ToList();
        var match = HostMatch(GameModeType.Race, startGame: true);
        var save = match.Save;
        try
        {
            Assert.Equal(($"DiomedesSave{match.ID}", -2), (GameNetworkManager.Instance.currentSaveFileName, GameNetworkManager.Instance.saveFileNum));
            GameNetworkManager.Instance.SaveGame(); // what an earlier day of this save left behind
            var containers = new[] { DawnNetworker.CreateSaveContainer(save.Name), DawnNetworker.CreateContractContainer(save.Name) };
            foreach (var container in containers) container.Save();
            var files = containers.Select(it => it.FilePath).Append(Path.Combine(Application.persistentDataPath, save.Name)).ToList();
            Assert.All(files, file => Assert.True(File.Exists(file)));

            Assert.True(Host.RunUntil(() => match.CurrentState == MatchState.InGame, 10));
            Assert.All(files, file => Assert.False(File.Exists(file)));
        }
        finally
        {
            Leave();
        }
        var saves = DiomedesPlugin.DiomedesDataContainer.GetOrCreateDefault<Dictionary<int, SaveMetadata>>(DiomedesKeys.SaveDatabase);
        Assert.Equal(5, saves.Count);
        Assert.Equal(older.Skip(1).Append(save), saves.Values.OrderBy(it => it.Created));
    }

    [Fact]
    public void TheShipAndTheCompanyFollowTheMatchRules()
    {
        Assert.True(game.Printed("[Menu] Launching online", 0, 0)); // the launch went straight past its last question
        var match = HostMatch(GameModeType.Race, startGame: true);
        try
        {
            var lever = Object.FindObjectOfType<StartMatchLever>();
            var from = game.Mark();
            Assert.True(Host.RunUntil(() => !lever.triggerScript.interactable, 5));
            lever.LeverAnimation();
            Assert.True(game.Printed("[HUD] [ Starting soon ]", from, 0));

            var round = StartOfRound.Instance;
            Assert.True(Host.RunUntil(() => ((ClientRaceGame)match.GameMode).GameData != null && !round.travellingToNewLevel, 15));
            Debug.Log("a vanilla log line");
            Assert.Equal(1f, round.companyBuyingRate);
            var terminal = Object.FindObjectOfType<Terminal>();
            terminal.Submit("route company");
            terminal.Submit("confirm");
            Assert.True(Host.RunUntil(() => round.currentLevelID == 3 && !round.travellingToNewLevel, 10));
            lever.LeverAnimation();
            Assert.True(Host.RunUntil(() => round.shipHasLanded, 10));

            var desk = Object.FindObjectOfType<DepositItemsDesk>();
            desk.Attack();
            var gold = RoundManager.Instance.SpawnItemInShip("Gold bar").scrapValue;
            round.OnClientConnect(1);
            round.allPlayerScripts[1].Die("Mauling"); // a crewmate's body lies in the ship
            desk.PlaceAllScrapOnCounter();
            desk.SellItemsOnServer();
            Assert.True(game.Printed($"[HUD] Sold Gold bar (${gold}), Body ($0): ${gold} earned. Your balance: ${TimeOfDay.Instance.profitQuota}", from, 0));
            Assert.False(game.Printed("Something reaches out", from, 0));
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
        var tester = game.Conductor.Find("Tester")!;
        Assert.Equal(new SimpleUser(tester.User!.UUID, "Tester", ""), DiomedesClientAPI.LocalUserInfo);
        var group = DiomedesClientAPI.DefineBingoChallengeGroup(NamespacedKey<ChallengeGroup>.From("othermod", "ship"), it => it.WithMaxAmount(1));
        var info = DiomedesClientAPI.DefineBingoChallenge(NamespacedKey<ChallengeInfo>.From("othermod", "sell_the_ship"), () => new SellTheShip(), it => it.AddToGroup(group));
        Assert.Same(group, DiomedesContent.ChallengeGroups[group.TypedKey]);
        Assert.Equal([group.TypedKey], info.Groups);
        var seed = Enumerable.Range(1, 100).First(seed => new BingoBoardGenerator(new System.Random(seed), DiomedesContent.Challenges.Values.ToList())
            .Generate().Squares.Cast<Shared.GameMode.Bingo.BingoSquare>().Any(it => it.Key == "sell_the_ship"));
        var defaultRace = DiomedesClientAPI.currentRaceGenerator;
        try
        {
            var bingo = (ClientBingoGame)HostMatch(GameModeType.Bingo).GameMode;
            game.Conductor.Send(tester, new GenerateDataRequestPacket { Seed = seed });
            Assert.True(Host.RunUntil(() => bingo.RealBoard?.Cast<BingoChallenge>().OfType<SellTheShip>().Any() == true, 10));
            Leave();

            DiomedesClientAPI.ReigsterRaceGenerator(NamespacedKey<IClientRaceGenerator>.From("othermod", "titan"), settings => new TitanRace(settings));
            HostMatch(GameModeType.Race);
            var sent = game.Conductor.WaitForAsync<RaceGameDataPacket>((_, it) => it.GameData.Quotas.All(q => q.Days.All(d => d.MoonKey == "titan" && d.Seed == 4242)));
            game.Conductor.Send(tester, new GenerateDataRequestPacket { Seed = 4242 });
            Assert.True(Host.RunUntil(() => sent.IsCompletedSuccessfully, 10));
        }
        finally
        {
            DiomedesClientAPI.currentRaceGenerator = defaultRace;
            Leave();
        }
    }

    /// <summary>Hosts a private match as the menu's buttons do, and starts its game (the ship loads) when asked.</summary>
    internal static ClientMatch HostMatch(GameModeType mode, bool startGame = false)
    {
        Object.FindObjectOfType<UI_MenuPortal>()?.BackToDiomedes();
        var panel = Object.FindObjectOfType<UI_HostPrivateMatch>(true);
        panel.gameObject.SetActive(true);
        ((Action)(mode switch { GameModeType.Race => panel.SetRace, GameModeType.Bingo => panel.SetBingo, _ => panel.SetKnockout }))();
        panel.Confirm();
        Assert.True(Host.RunUntil(() => DiomedesPlugin.IsInMatch() && Object.FindObjectOfType<UI_MatchLobbyHeader>(), 5));
        if (startGame)
        {
            Object.FindObjectOfType<UI_MatchLobbyHeader>().StartGame();
            Assert.True(Host.RunUntil(() => StartOfRound.Instance && StartOfRound.Instance.localPlayerController, 10));
        }
        return DiomedesPlugin.CurrentMatch!;
    }

    /// <summary>Leaves the game lobby (back to the main menu) and the match.</summary>
    internal static void Leave()
    {
        if (StartOfRound.Instance) GameNetworkManager.Instance.Disconnect();
        if (DiomedesPlugin.IsInMatch()) DiomedesPlugin.NetworkManager.LeaveMatch();
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 5));
    }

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
