using Athena;
using Conductor;
using Diomedes.Client;
using Diomedes.Client.Match;
using Diomedes.Shared.Data.Match;
using Diomedes.Shared.GameMode.GameSettings;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Diomedes.Tests.Game;

/// <summary>The player "Tester" of the job tests: clicks and types in the shown UI, hosts a match and gets it in game, leaves it.</summary>
public static class MatchSetup
{
    /// <summary>The conductor's end of the player's connection: its Received lists what the player sent.</summary>
    public static ConductorClient Me(GameFixture game) => game.Conductor.Find("Tester")!;

    /// <summary>Runs frames until the player has sent a T, after its first <paramref name="from"/> packets, that the filter accepts.</summary>
    public static T Sent<T>(GameFixture game, int from, Func<T, bool>? filter = null, float seconds = 5) where T : AthenaPacket
    {
        T? found = null;
        Assert.True(GameHost.Host.RunUntil(() => (found = Me(game).Received.Skip(from).OfType<T>().FirstOrDefault(filter ?? (_ => true))) != null, seconds),
            $"no {typeof(T).Name} sent");
        return found!;
    }

    public static IEnumerable<GameObject> Active(string name) =>
        Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(go => go.name == name && go.activeInHierarchy);

    /// <summary>The texts shown by the active objects of that name, sorted.</summary>
    public static string[] Texts(string name) => Active(name).Select(go => go.GetComponent<TMP_Text>().text).Order().ToArray();

    public static void Click(string name, string? label = null) =>
        Active(name).Select(go => go.GetComponent<Button>()).First(b => label == null || b.GetComponentInChildren<TMP_Text>().text == label).Press();

    /// <summary>Types the text into the active input field of that name and presses Enter.</summary>
    public static void Submit(string name, string text)
    {
        var input = Active(name).First().GetComponent<TMP_InputField>();
        input.text = text;
        input.OnSubmit(null);
    }

    /// <summary>Hosts a match of that mode from the main menu, through the Diomedes menu; returns once its lobby shows.</summary>
    public static ClientMatch Host(GameModeType mode = GameModeType.Race)
    {
        if (Active("Portal").Any()) Click("Portal");
        Click("HostButton", "[ Host Private Match ]");
        Click(mode.ToString());
        Click("Confirm", "[ Create Match ]");
        Assert.True(GameHost.Host.RunUntil(() => DiomedesPlugin.CurrentMatch != null && Active("LobbyScreen").Any(), 5), "no lobby");
        return DiomedesPlugin.CurrentMatch!;
    }

    /// <summary>The host starts the match; returns once it is in game, the player's crew in the captain's game lobby.</summary>
    public static ClientMatch Start()
    {
        var match = DiomedesPlugin.CurrentMatch!;
        Click("StartGame");
        Assert.True(GameHost.Host.RunUntil(() => match.CurrentState == MatchState.InGame && StartOfRound.Instance, 15), "not in game");
        return match;
    }

    public static ClientMatch HostInGame(GameModeType mode = GameModeType.Race)
    {
        Host(mode);
        return Start();
    }

    /// <summary>Leaves the game lobby and the match as the player would, and opens a fresh main menu.</summary>
    public static void Leave()
    {
        if (StartOfRound.Instance) GameNetworkManager.Instance.Disconnect();
        if (DiomedesPlugin.CurrentMatch != null)
        {
            if (Active("Portal").Any()) Click("Portal");
            Click("Leave");
        }
        SceneManager.LoadScene("MainMenu");
        Assert.True(GameHost.Host.RunUntil(() => Active("Portal").Any() && DiomedesPlugin.CurrentMatch == null, 5), "not at the main menu");
    }
}
