/*
 * Runs client-side rules directly in the booted game. These cover save pruning and the
 * delete-all-at-startup option, the plug-in's hooks on GameNetworkManager, the company desk,
 * buying rate, selling and logging, the match lever predicates, the client API's generator
 * registry, and how a failing packet handler is reported. Hook finds the plug-in's static method
 * whose first parameter has the orig delegate's type and invokes it with an orig that records its
 * calls. Each test can then see whether and with what values the plug-in called through. Match
 * tests host through MatchSetup and call Leave in finally so later tests start outside a match.
 */
using System.Net.WebSockets;
using System.Reflection;
using Athena;
using Athena.Unity;
using Athena.WebSockets;
using BepInEx.Bootstrap;
using Dawn;
using Diomedes.Client;
using Diomedes.Client.API;
using Diomedes.Client.GameMode;
using Diomedes.Client.GameMode.Knockout;
using Diomedes.Client.GameMode.Race;
using Diomedes.Client.GameMode.StartWhenLeverPulledPredicates;
using Diomedes.Client.Networking;
using Diomedes.Client.Saves;
using Diomedes.Shared;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Tests.Game;
using UnityEngine;
using static Diomedes.Tests.Game.MatchSetup;

namespace Diomedes.Tests;

/// <summary>The rules under the match saves, the in-game rules and the client API, called directly in the booted game.</summary>
[Collection(GameCollection.Name)]
public class ClientRulesTests(GameFixture game)
{
    [Fact]
    public void PruningDeletesTheOldestSavesBeyondTheMax()
    {
        // Save IDs 3, 1 and 2 get dates in months 3, 1 and 2, so save 1 is the oldest.
        var saves = new[] { 3, 1, 2 }.ToDictionary(id => id, id => new SaveMetadata($"RulesSave{id}", id, new DateTime(2025, id, 1)));
        var container = new PersistentDataContainer(Path.Combine(game.GameRoot, "rules-saves.json"));
        container.Set(DiomedesKeys.SaveDatabase, saves);
        // Writes an ES3 file for each save so that deleting the file can be checked.
        foreach (var save in saves.Values) ES3.Save("GroupCredits", 60, save.Name);
        var manager = new DiomedesSaveManager(container, 2);

        // With a maximum of 2 and three saves, the first prune removes save 1 from the same
        // dictionary and deletes its file. The second finds nothing beyond the maximum.
        manager.DoPrune();
        manager.DoPrune();

        Assert.Equal([2, 3], saves.Keys.Order());
        Assert.Equal([false, true, true], new[] { 1, 2, 3 }.Select(id => File.Exists(Path.Combine(Application.persistentDataPath, $"RulesSave{id}"))));
    }

    [Fact]
    public void DeleteAllNextStartupDeletesEverySaveThenTurnsItselfOff()
    {
        var plugin = (DiomedesPlugin)Chainloader.PluginInfos["me.valmetia.diomedes"].Instance;
        var deleteAll = plugin.Config.Bind("Save Handling", "Delete All Next Startup", false);
        var save = DiomedesPlugin.SaveManager.GetOrCreateForMatch(9);
        ES3.Save("GroupCredits", 60, save.Name);
        deleteAll.Value = true;

        // SetupSaveManager is non-public. Invoking it reruns the startup path that reads the flag
        // just set.
        typeof(DiomedesPlugin).GetMethod("SetupSaveManager", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(plugin, null);

        Assert.Empty(DiomedesPlugin.DiomedesDataContainer.GetOrCreateDefault<Dictionary<int, SaveMetadata>>(DiomedesKeys.SaveDatabase));
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, save.Name)));
        Assert.False(deleteAll.Value);
        // The reset flag must reach the config file on disk, not only the in-memory entry.
        Assert.Contains("Delete All Next Startup = false", File.ReadAllText(plugin.Config.ConfigFilePath));
    }

    [Fact]
    public void TheMatchSaveNumberIsNeverKeptOnStartOrQuit()
    {
        var manager = GameNetworkManager.Instance;
        var seen = new List<int>();
        // Each pair is the saveFileNum set before the hook runs and an orig that records the
        // number it sees. A value of -2 reaches both Start and OnApplicationQuit as 0, while 1
        // passes unchanged.
        foreach (var (number, orig) in new (int, Delegate)[] { (-2, (On.GameNetworkManager.orig_Start)(it => seen.Add(it.saveFileNum))),
                     (-2, (On.GameNetworkManager.orig_OnApplicationQuit)(it => seen.Add(it.saveFileNum))), (1, (On.GameNetworkManager.orig_OnApplicationQuit)(it => seen.Add(it.saveFileNum))) })
        {
            manager.saveFileNum = number;
            Hook(orig, manager);
        }
        // Resets the shared singleton's number so later tests do not inherit it.
        manager.saveFileNum = 0;
        Assert.Equal([0, 0, 1], seen);
    }

    [Fact]
    public void TheCompanyAndVanillaLogsFollowTheMatchSettingsOnlyInAMatch()
    {
        var calls = 0;
        On.DepositItemsDesk.orig_Attack attack = _ => calls++;
        On.UnityEngine.Debug.orig_Log_object log = _ => calls++;
        // Outside a match each orig runs once, which makes 4 calls, and SellAndDisplayItemProfits
        // adds the 1000 credits it was passed, for 1004.
        foreach (var orig in new Delegate[] { attack, log, (On.TimeOfDay.orig_SetBuyingRateForDay)(_ => calls++), (On.DepositItemsDesk.orig_SellItemsOnServer)(_ => calls++) })
            Hook(orig, null);
        Hook((On.DepositItemsDesk.orig_SellAndDisplayItemProfits)((_, _, credits) => calls += credits), null, 0, 1000);
        Assert.Equal(1004, calls); // outside a match the game is left as it is

        Host(GameModeType.Race);
        var race = (ClientRaceGame)HostGameLobby().GameMode;
        try
        {
            var desk = UnityEngine.Object.FindObjectOfType<DepositItemsDesk>();
            (calls, desk.attacking, race.CompanySettings.Flags) = (0, true, CompanyFlags.AlwaysMaxBuyRate);
            // With only AlwaysMaxBuyRate set, the hook skips orig and clears attacking. With
            // CanAttack set, it calls orig.
            Hook(attack, desk);
            Assert.Equal((0, false), (calls, desk.attacking));
            race.CompanySettings.Flags = CompanyFlags.CanAttack;
            Hook(attack, desk);
            Assert.Equal(1, calls);

            var rates = new List<float>();
            foreach (var flags in new[] { CompanyFlags.CanAttack, CompanyFlags.AlwaysMaxBuyRate })
            {
                race.CompanySettings.Flags = flags;
                // The orig sets the rate to 0.3. That value survives under CanAttack, but
                // AlwaysMaxBuyRate leaves 1 after the hook.
                Hook((On.TimeOfDay.orig_SetBuyingRateForDay)(_ => StartOfRound.Instance.companyBuyingRate = 0.3f), TimeOfDay.Instance);
                rates.Add(StartOfRound.Instance.companyBuyingRate);
            }
            Assert.Equal([0.3f, 1f], rates);
            // 1000 credits are passed in, but orig receives the profit quota instead.
            Hook((On.DepositItemsDesk.orig_SellAndDisplayItemProfits)((_, _, credits) => calls = credits), desk, 0, 1000);
            Assert.Equal(TimeOfDay.Instance.profitQuota, calls);

            var gold = RoundManager.Instance.SpawnItemInShip("Gold bar");
            var crewmate = StartOfRound.Instance.allPlayerScripts[1];
            // The dead crewmate's body is put on the counter as a GrabbableObject beside the gold
            // bar.
            crewmate.SpawnDeadBody();
            var body = crewmate.deadBody.GetComponent<GrabbableObject>();
            desk.itemsOnCounter.AddRange([gold, body]);
            var values = new List<(int, int)>();
            foreach (var allowed in new[] { true, false })
            {
                race.ScrapClearSettings.AllowSellingDeadPlayers = allowed;
                Hook((On.DepositItemsDesk.orig_SellItemsOnServer)(_ => values.Add((gold.scrapValue, body.scrapValue))), desk);
                body.SetScrapValue(5);
                // SetScrapValue(5) runs just before the credits display, so the value the display
                // sees shows what the hook does.
                Hook((On.HUDManager.orig_DisplayCreditsEarning)((_, _, sold, _) => values.Add((sold[0].scrapValue, sold[1].scrapValue))), null, 0, new[] { gold, body }, 0);
            }
            // When selling dead players is allowed, the body is worth 5 both at sale and in the
            // display. When it is not, orig sees 0 both times. The gold bar's value is unchanged
            // in every case.
            Assert.Equal([(gold.scrapValue, 5), (gold.scrapValue, 5), (gold.scrapValue, 0), (gold.scrapValue, 0)], values);

            calls = 0;
            // With vanilla logging off the line never reaches orig. After enabling it, exactly one
            // call gets through.
            Hook(log, "a line");
            race.MainSettings.AllowVanillaLogging = true;
            Hook(log, "a line");
            Assert.Equal(1, calls);
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void TheLeverPredicatesLockItWithTheirReason()
    {
        // Gives, for each predicate in order, its fail reason or "allowed".
        string Reasons(MatchLeverState state) => string.Join(", ", new IMatchLeverPredicate[] { new StartingSoonLeverPredicate(), new KnockoutLeverPredicate() }
            .Select(it => it.Evaluate(state) is MatchLeverResult.FailResult fail ? fail.Reason : "allowed"));
        var match = Host(GameModeType.Knockout);
        try
        {
            var knockout = (ClientKnockoutGame)match.GameMode;
            Assert.Equal("allowed, allowed", Reasons(MatchLeverState.NotInShip));
            // In the ship, StartingSoon locks the lever, and Knockout reports Eliminated until
            // Lives is set to 1.
            Assert.Equal("Starting soon, Eliminated", Reasons(MatchLeverState.InShip));
            typeof(ClientKnockoutGame).GetProperty("Lives")!.SetValue(knockout, 1);
            Assert.Equal("Starting soon, Waiting for other crews", Reasons(MatchLeverState.InShip));
            // Once QuotaData is set, Knockout allows the lever.
            knockout.QuotaData = new();
            Assert.Equal("Starting soon, allowed", Reasons(MatchLeverState.InShip));
            // A NewMatchHostPacket from the conductor with a new UUID hands hosting away. After
            // that, Knockout waits for the match host.
            game.Conductor.Send(Me(game), new NewMatchHostPacket { UUID = Guid.NewGuid() });
            Assert.True(Until(() => !match.IsHost));
            Assert.Equal("Starting soon, Waiting for the match host", Reasons(MatchLeverState.InShip));
        }
        finally
        {
            Leave();
        }
    }

    [Fact]
    public void TheApiReplacesTheGeneratorsAndHasNoUserBeforeLogin()
    {
        // These statics are shared by the whole run, so they are saved here and restored in
        // finally.
        var (race, knockout, network) = (DiomedesClientAPI.currentRaceGenerator, DiomedesClientAPI.currentKnockoutGenerator, DiomedesPlugin.NetworkManager);
        var networkManager = typeof(DiomedesPlugin).GetProperty(nameof(DiomedesPlugin.NetworkManager), BindingFlags.NonPublic | BindingFlags.Static)!;
        try
        {
            var raceGenerator = new DefaultClientRaceGenerator(new(1, false, 1, false, false), []);
            var knockoutGenerator = new DefaultClientKnockoutGenerator(new(1, false, 1, 1, false, false), []);
            DiomedesClientAPI.ReigsterRaceGenerator(NamespacedKey<IClientRaceGenerator>.From("othermod", "race"), _ => raceGenerator);
            DiomedesClientAPI.RegisterKnockoutGenerator(NamespacedKey<IClientKnockoutGenerator>.From("othermod", "knockout"), _ => knockoutGenerator);
            // Whatever settings are passed, the current generators now return the instances the
            // registered factories made.
            Assert.Same(raceGenerator, DiomedesClientAPI.currentRaceGenerator!(new(2, true, 3, false, false)));
            Assert.Same(knockoutGenerator, DiomedesClientAPI.currentKnockoutGenerator!(new(2, true, 1, 3, false, false)));

            // Swaps in a new DiomedesNetworkManager that has not logged in, so LocalUserInfo is
            // null.
            networkManager.SetValue(null, new DiomedesNetworkManager());
            Assert.Null(DiomedesClientAPI.LocalUserInfo);
        }
        finally
        {
            (DiomedesClientAPI.currentRaceGenerator, DiomedesClientAPI.currentKnockoutGenerator) = (race, knockout);
            networkManager.SetValue(null, network);
        }
    }

    [Fact]
    public async Task AHandlerThatFailsAtOnceIsReported()
    {
        // Opens a local WebSocket pair. The client end backs the connection, and the server end
        // sends to it.
        var (listener, server, client) = await TransportTests.ConnectAsync();
        var conn = new UnityNetworkConnection(new AthenaWebSocketTransport(client));
        var reported = new TaskCompletionSource<Exception>();
        conn.OnException += e => reported.TrySetResult(e);
        // The handler returns an already faulted task, without ever awaiting.
        conn.Register(new PacketRegister().RegisterPacket(ManualEjectPacket.ID, (_, _) => Task.FromException(new InvalidOperationException("refused"))));
        _ = conn.RunAsync();

        // The message is only the 2-byte packet ID in BitConverter's machine byte order, with no
        // payload.
        await server.SendAsync(BitConverter.GetBytes((ushort)ManualEjectPacket.ID), WebSocketMessageType.Binary, true, CancellationToken.None);

        // Each poll runs the connection's queue on this thread, until the handler's exception
        // arrives through OnException.
        Assert.True(Until(() => { conn.RunThroughQueue(); return reported.Task.IsCompleted; }));
        Assert.Equal("refused", (await reported.Task).Message);
        // The connection is disposed and the listener closed, so the port and sockets are
        // released.
        await conn.DisposeAsync();
        listener.Close();
    }

    // Calls the plug-in's On. hook that takes this kind of orig, as the hook chain would.
    private static void Hook(Delegate orig, object? self, params object[] args) => typeof(DiomedesPlugin).Assembly.GetTypes()
        .SelectMany(it => it.GetMethods(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
        .Single(it => it.GetParameters() is [var first, ..] && first.ParameterType == orig.GetType()).Invoke(null, [orig, self, .. args]);
}
