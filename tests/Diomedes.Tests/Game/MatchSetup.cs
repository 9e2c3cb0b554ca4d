using Athena;
using Conductor;
using Diomedes.Client;
using Diomedes.Client.Match;
using Diomedes.Client.UI.Settings;
using Diomedes.Shared;
using Diomedes.Shared.Data;
using Diomedes.Shared.Data.Match;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.Packets;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Diomedes.Tests.Game;

/// <summary>
/// The player "Tester" of the job tests: clicks and types in the shown UI, hosts a match and gets it in game, plays the ship, leaves.
/// Waits for what comes over the network run frames in real time (<see cref="Until"/>); waits on the game's own clock run its frames
/// unpaced (EngineLoop).
/// </summary>
public static class MatchSetup
{
    public static readonly UserInfo Bob = new() { Username = "Bob", UUID = Guid.NewGuid(), DiscordID = "" };

    /// <summary>The conductor's end of the player's connection: its Received lists what the player sent.</summary>
    public static ConductorClient Me(GameFixture game) => game.Conductor.Find("Tester")!;

    /// <summary>Runs frames in real time until done, or the timeout; true when done.</summary>
    public static bool Until(Func<bool> done, float seconds = 5) => GameHost.Host.RunUntil(done, seconds);

    /// <summary>Runs frames until the player has sent a T, after its first <paramref name="from"/> packets, that the filter accepts.</summary>
    public static T Sent<T>(GameFixture game, int from, Func<T, bool>? filter = null, float seconds = 5) where T : AthenaPacket
    {
        T? found = null;
        // found is set inside the predicate, so the packet that ended the wait is the one
        // returned.
        Assert.True(Until(() => (found = AllSent<T>(game, from).FirstOrDefault(filter ?? (_ => true))) != null, seconds), $"no {typeof(T).Name} sent");
        return found!;
    }

    /// <summary>Every T the player has sent after its first <paramref name="from"/> packets.</summary>
    public static IEnumerable<T> AllSent<T>(GameFixture game, int from) => Me(game).Received.Skip(from).OfType<T>();

    public static IEnumerable<GameObject> Active(string name) =>
        Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(go => go.name == name && go.activeInHierarchy);

    /// <summary>The texts shown by the active objects of that name, sorted.</summary>
    public static string[] Texts(string name) => Active(name).Select(go => go.GetComponent<TMP_Text>().text).Order().ToArray();

    /// <summary>
    /// With a label, only the button whose child text equals it is pressed. First throws when there
    /// is none.
    /// </summary>
    public static void Click(string name, string? label = null) =>
        Active(name).Select(go => go.GetComponent<Button>()).First(b => label == null || b.GetComponentInChildren<TMP_Text>().text == label).Press();

    /// <summary>Types the text into the active input field of that name and presses Enter.</summary>
    public static void Submit(string name, string text)
    {
        var input = Active(name).First().GetComponent<TMP_InputField>();
        input.text = text;
        // OnSubmit stands in for pressing Enter, so the field's submit handlers run.
        input.OnSubmit(null);
    }

    /// <summary>Types the sentence into the ship's terminal; returns what the terminal shows then.</summary>
    public static string Terminal(string sentence)
    {
        var terminal = Object.FindObjectOfType<global::Terminal>();
        terminal.Submit(sentence);
        return terminal.currentText;
    }

    /// <summary>Hosts a match of that mode from the main menu, through the Diomedes menu; returns once its lobby shows.</summary>
    public static ClientMatch Host(GameModeType mode = GameModeType.Race)
    {
        // The Diomedes menu is reached through the Portal when it shows.
        if (Active("Portal").Any()) Click("Portal");
        Click("HostButton", "[ Host Private Match ]");
        Click(mode.ToString());
        Click("Confirm", "[ Create Match ]");
        Assert.True(Until(() => DiomedesPlugin.CurrentMatch != null && Active("LobbyScreen").Any()), "no lobby");
        return DiomedesPlugin.CurrentMatch!;
    }

    /// <summary>The host sets a setting of the match (as its settings panel shows it: category, name) to the value.</summary>
    public static void Setting<T>(string category, string name, T value)
    {
        // Inactive objects are searched as well, so a setting can be edited while its panel is
        // closed.
        Assert.True(Object.FindObjectOfType<UI_MatchSettings>(true).TryGetSetting<T>(category, name, out var setting), name);
        setting.EditValue(value);
    }

    public static void SetSeed(int seed) => Setting("Main Settings", "Master Seed:\n(0 for random)", seed);

    /// <summary>The server's news of Bob joining the match in a crew of his own, Crew 2.</summary>
    public static void BobJoinsCrew2(GameFixture game)
    {
        // Crew IDs start at 0, so ID 1 is shown as "Crew 2". Bob is its captain and only member.
        game.Conductor.Send(Me(game), new NewCrewPacket { CrewInfo = new CrewInfo { ID = 1, Name = "Crew 2", CaptainUUID = Bob.UUID, Color = DColor.FromHexCode("#3cb44b") } });
        game.Conductor.Send(Me(game), new PlayerJoinedPacket { UserInfo = Bob, CrewID = 1 });
    }

    /// <summary>The host presses Start Game: the match goes to PreMatch; returns once the player, the captain, hosts the crew's game lobby.</summary>
    public static ClientMatch HostGameLobby()
    {
        Click("StartGame");
        Assert.True(Until(() => GameNetworkManager.Instance.lobbyJoinable && StartOfRound.Instance, 15), "no game lobby");
        return DiomedesPlugin.CurrentMatch!;
    }

    /// <summary>The host starts the match; returns once it is in game, the player's crew (the player alone) in the captain's game lobby.</summary>
    public static ClientMatch Start()
    {
        HostGameLobby();
        return InGame();
    }

    /// <summary>The captain reports ready 5 s (of the game's clock) after the game lobby opened; returns once the server has put the match in game.</summary>
    public static ClientMatch InGame()
    {
        var match = DiomedesPlugin.CurrentMatch!;
        // The game's clock is advanced 5 s unpaced for the captain's ready delay. The server's
        // answer is then awaited in real time.
        EngineLoop.RunFor(5);
        Assert.True(Until(() => match.CurrentState == MatchState.InGame, 10), "not in game");
        return match;
    }

    public static ClientMatch HostInGame(GameModeType mode = GameModeType.Race)
    {
        Host(mode);
        return Start();
    }

    /// <summary>Pulls the lever once it can be pulled; returns once the ship has landed, or has left and the day is over (the game's clock).</summary>
    public static void Lever(bool landing)
    {
        var (lever, round) = (Object.FindObjectOfType<StartMatchLever>(), StartOfRound.Instance);
        // The lever is pulled only once it is interactable and the ship is no longer travelling.
        Assert.True(EngineLoop.RunUntil(() => lever.triggerScript.interactable && !round.travellingToNewLevel, 10), "the lever cannot be pulled");
        lever.LeverAnimation();
        Assert.True(EngineLoop.RunUntil(() => landing ? round.shipHasLanded : round.inShipPhase, 15), landing ? "not landed" : "not back in orbit");
    }

    /// <summary>Leaves the game lobby and the match as the player would, and opens a fresh main menu.</summary>
    public static void Leave()
    {
        // Disconnecting from the game lobby first brings back the menu where the match's Leave
        // button is.
        if (StartOfRound.Instance) GameNetworkManager.Instance.Disconnect();
        if (DiomedesPlugin.CurrentMatch != null)
        {
            if (Active("Portal").Any()) Click("Portal");
            Click("Leave");
        }
        // The main menu is reloaded so each test starts from a fresh one.
        SceneManager.LoadScene("MainMenu");
        Assert.True(Until(() => Active("Portal").Any() && DiomedesPlugin.CurrentMatch == null), "not at the main menu");
    }
}
