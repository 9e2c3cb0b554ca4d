using System.Text;
using Conductor;
using Diomedes.Client;
using GameHost;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Diomedes.Tests.Game;

/// <summary>
/// Every test in this collection shares one booted game and runs one after another.
/// </summary>
[CollectionDefinition(Name)]
public sealed class GameCollection : ICollectionFixture<GameFixture>
{
    public const string Name = "Game";
}

/// <summary>
/// The game with the plug-in, booted once per test process the way examples/GameHost boots it, logged in to an in-process
/// conductor stand-in. Tests act as a player would and leave the game at the main menu, out of any match.
/// </summary>
public sealed class GameFixture : IAsyncLifetime
{
    private readonly StringBuilder _printed = new();

    public ConductorServer Conductor { get; } = new() { Log = _ => { } };
    /// <summary>
    /// A fresh directory per test process, so no earlier run's saves or config carry over.
    /// </summary>
    public string GameRoot { get; } = Path.Combine(Path.GetTempPath(), "diomedes-tests-" + Guid.NewGuid().ToString("N"));

    public async Task InitializeAsync()
    {
        await Conductor.StartAsync();
        // Set before the boot so its output is recorded too; everything still reaches the console.
        Console.SetOut(new Recorder(_printed, Console.Out));
        Host.Boot(GameRoot, Conductor.Url, "Tester", 76561190000000042);
        // Allows 30 seconds for the login and the main menu together.
        Assert.True(Host.RunUntil(() => DiomedesPlugin.NetworkManager.LocalUser != null && SceneManager.GetActiveScene().name == "MainMenu", 30),
            "the game did not reach the main menu logged in");
    }

    public async Task DisposeAsync()
    {
        Application.Quit();
        await Conductor.DisposeAsync();
    }

    /// <summary>Runs frames until the game has printed the text since <paramref name="from"/>, or the timeout.</summary>
    public bool Printed(string text, int from = 0, float timeoutSeconds = 10) =>
        Host.RunUntil(() => { lock (_printed) return _printed.ToString(from, _printed.Length - from).Contains(text); }, timeoutSeconds);

    /// <summary>Where the printed text ends now; pass it to <see cref="Printed"/> to look only at what comes after.</summary>
    public int Mark() { lock (_printed) return _printed.Length; }

    private sealed class Recorder(StringBuilder printed, TextWriter console) : TextWriter
    {
        public override Encoding Encoding => console.Encoding;
        /// <summary>
        /// Locked because the game may write while a test reads the text.
        /// </summary>
        public override void Write(char value) { lock (printed) printed.Append(value); console.Write(value); }
        public override void Write(string? value) { lock (printed) printed.Append(value); console.Write(value); }
    }
}
