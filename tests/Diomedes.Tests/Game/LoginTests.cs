/*
 * Checks how the game logs in to the conductor: as a guest at the first start, with a saved
 * session token, and through the Discord browser flow. It also checks the menu notices shown when
 * login fails, restrictions and the competitive mod list, and the tip shown when the connection is
 * lost. Tests that need a fresh start launch an OtherGame, a separate GameHost process with its
 * own game folder. Its output is collected and searched while this process keeps running its own
 * frames, and it takes commands on its standard input. The restrictions test sets the shared
 * game's network state back to clean in finally.
 */
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Conductor;
using Diomedes.Client;
using Diomedes.Client.Networking;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.Packets;
using GameHost;
using Object = UnityEngine.Object;

namespace Diomedes.Tests.Game;

[Collection(GameCollection.Name)]
public class LoginTests(GameFixture game)
{
    private static DiomedesNetworkManager Network => DiomedesPlugin.NetworkManager;

    [Fact]
    public void TheGameLogsInAsAGuestWithItsUsernameAndSteamId()
    {
        var me = game.Conductor.Find("Tester")!;
        // The fixture's boot sent exactly one guest login for the shared player.
        var login = me.Received.OfType<LoginGuestPacket>().Single();

        // The username and Steam ID are the ones the fixture passed to Host.Boot.
        Assert.Equal(("Tester", 76561190000000042UL, 81), (login.PreferredUsername, login.SteamID, login.GameVersion));
        Assert.Equal((me.User!.UUID, "Tester"), (Network.LocalUser.UUID, Network.LocalUser.Username));
        Assert.True(Host.RunUntil(() => me.Received.OfType<ACVPacket>().Any(), 10));
        // Exactly one ACVPacket arrives after login, with VID 1.
        Assert.Equal(1, Assert.Single(me.Received.OfType<ACVPacket>()).VID);
        // A successful login shows no menu notification.
        Assert.False(Object.FindObjectOfType<MenuManager>().menuNotification.activeSelf);
        Assert.True(game.Printed("[Menu] Main menu")); // the game's own menu start ran too
    }

    [Fact]
    public void TheSavedSessionTokenLogsInAtTheNextStartAndARefusedOneFallsBackToANormalLogin()
    {
        // The fixture's login saved a session token, which the copies below reuse or replace.
        Assert.True(Network.AuthStorage.TryGetSessionToken(out var token));
        var saved = DiomedesPlugin.DiomedesDataContainer.FilePath;
        // Copies the saved data file into another game folder at the same relative path, with the
        // token replaced.
        string Seed(string name, string withToken)
        {
            var file = Path.Combine(game.GameRoot + name, Path.GetRelativePath(game.GameRoot, saved));
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, File.ReadAllText(saved).Replace(token!, withToken));
            return file;
        }
        var refusedFile = Seed("-refused", "refused-token");
        Seed("-next", token!);

        using var next = new OtherGame(game.GameRoot + "-next", game.Conductor.Url);
        using var refused = new OtherGame(game.GameRoot + "-refused", game.Conductor.Url, "Bob");

        // The next start logs in with the token as the same user and UUID, without a guest login.
        Assert.True(next.Printed($"Logged in! Tester (\"{Network.LocalUser.UUID}\")"));
        Assert.True(refused.Printed("Logged in! Bob"));
        var sent = game.Conductor.Clients.Single(c => c.User?.Username == "Bob").Received;
        // The refused token is tried first, then the game falls back to a guest login.
        Assert.Equal("refused-token", Assert.IsType<LoginSessionPacket>(sent[0]).SessionToken);
        Assert.IsType<LoginGuestPacket>(sent[1]);
        // The refused token is removed from the saved file.
        Assert.DoesNotContain("refused-token", File.ReadAllText(refusedFile));
    }

    [Fact]
    public async Task DiscordLoginTakesTheCodeTheBrowserBringsBack()
    {
        // A separate conductor with a Discord client ID, so the game takes the Discord login path.
        await using var conductor = new ConductorServer(new ConductorOptions { DiscordClientID = "1234" }) { Log = _ => { } };
        await conductor.StartAsync();
        using var other = new OtherGame(game.GameRoot + "-discord", conductor.Url);
        using var browser = new HttpClient();

        // The game prints the authorization address it opens, with the client ID and the local
        // redirect.
        Assert.True(other.Printed("[Browser] https://discord.com/api/oauth2/authorize?client_id=1234&redirect_uri=http%3A%2F%2Flocalhost%3A54321%2FdiscordAuth"));
        // A state without a code fails, and so does a code without the game's state.
        Assert.Contains("fail!", await browser.GetStringAsync($"http://localhost:54321/discordAuth?state={other.State}"));
        Assert.Contains("fail!", await browser.GetStringAsync("http://localhost:54321/discordAuth?code=foreign")); // not from the game's request
        other.Send("call MenuManager.CloseMenuNotification");
        // While waiting for the browser, the game has not yet left its init scene, so there is no
        // MenuManager.
        Assert.True(other.Printed("No live MenuManager")); // still waiting in the init scene

        // Code and state together succeed, and the conductor receives the code as the auth code.
        Assert.Contains("success", await browser.GetStringAsync($"http://localhost:54321/discordAuth?code=abc&state={other.State}"));
        Assert.Equal("abc", (await conductor.WaitForAsync<LoginDiscordPacket>()).AuthCode);
        Assert.True(other.Printed("Logged in! Discord"));

        // The player refuses: the game stops waiting and says so.
        using var refused = new OtherGame(game.GameRoot + "-discord-refused", conductor.Url);
        Assert.True(refused.Printed("[Browser] https://discord.com/"));
        // A denial carrying the right state fails and ends the wait with the connection notice.
        Assert.Contains("fail!", await browser.GetStringAsync($"http://localhost:54321/discordAuth?error=access_denied&state={refused.State}"));
        Assert.True(refused.Printed("[Menu notification] Failed to connect to the Diomedes Conductor!"));
    }

    [Fact]
    public async Task TheMainMenuTellsWhyThereIsNoLogin()
    {
        // One conductor reports an older version, and the other refuses guests as full.
        await using var older = new ConductorServer(new ConductorOptions { Version = "0.9.0" }) { Log = _ => { } };
        await using var full = new ConductorServer(new ConductorOptions { RefuseGuests = LoginFailReason.Full }) { Log = _ => { } };
        await older.StartAsync();
        await full.StartAsync();

        // A game pointed at an address where the connection fails.
        using var none = new OtherGame(game.GameRoot + "-none", "ws://127.0.0.1:1/client");
        using var mismatch = new OtherGame(game.GameRoot + "-mismatch", older.Url);
        using var refused = new OtherGame(game.GameRoot + "-full", full.Url);

        Assert.True(none.Printed("[Menu notification] Failed to connect to the Diomedes Conductor!"));
        Assert.True(mismatch.Printed("[Menu notification] Diomedes version mismatch!\nServer is 0.9.0, Your version is 0.9.1"));
        Assert.True(refused.Printed("[Menu notification] The server is currently full, try again later!"));
    }

    [Fact]
    public void RestrictionsAreAppliedAndAModOutsideTheCompetitiveListIsReported()
    {
        var me = game.Conductor.Find("Tester")!;
        var from = game.Mark();
        try
        {
            // An empty LiftedAt makes the text restriction permanent.
            game.Conductor.Send(me, new ApplyRestrictionsPacket { Restrictions = new ClientRestrictions { Text = new ActiveClientRestriction { LiftedAt = "" } } });
            Assert.True(game.Printed("Text Chat Restricted? true", from));
            Assert.True(Network.Restrictions.Text!.IsPermanent());

            // A list holding only another mod's GUID leaves this plug-in off it, so the game
            // reports itself.
            game.Conductor.Send(me, new CompetitiveModListPacket { ModGUIDS = ["com.github.teamxiaolan.dawnlib"] });
            // Waits for the report from this player only, not from OtherGame clients.
            var reported = game.Conductor.WaitForAsync<NonCompetitiveModInstalledPacket>((client, _) => client == me);
            Assert.True(Host.RunUntil(() => reported.IsCompletedSuccessfully, 10));
            Assert.True(game.Printed("Diomedes.Client is not valid for competitive play", from, 0));
        }
        finally
        {
            // Restores clean restrictions and clears the non-competitive flag through reflection,
            // so the shared player is as before.
            game.Conductor.Send(me, new ApplyRestrictionsPacket { Restrictions = ClientRestrictions.Clean });
            Host.RunUntil(() => Network.Restrictions.IsClean(), 5);
            typeof(DiomedesNetworkManager).GetProperty(nameof(Network.HasNonCompetitiveModInstalled))!.SetValue(Network, false);
        }
    }

    [Fact]
    public async Task LosingTheConnectionShowsTheDisconnectedTip()
    {
        // A conductor of its own, so disposing it does not disconnect the shared game.
        var conductor = new ConductorServer { Log = _ => { } };
        await conductor.StartAsync();
        using var other = new OtherGame(game.GameRoot + "-lost", conductor.Url);
        Assert.True(other.Printed("Logged in!"));
        // Waits for the menu, then hosts, so the HUD that shows the tip is up.
        other.Send("wait 1"); // the menu comes up
        other.Send("call MenuManager.ConfirmHostButton");
        Assert.True(other.Printed("[HUD] Aboard the ship"));

        // Shutting the conductor down drops the other game's connection.
        await conductor.DisposeAsync();

        Assert.True(other.Printed("[HUD tip] Disconnected!: You've been disconnected from the Diomedes server!"));
    }

    /// <summary>A game of its own: examples/GameHost in another process, with its own game folder; commands go to its standard input.</summary>
    private sealed class OtherGame : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new();
        private readonly string _root;

        public OtherGame(string root, string conductor, string username = "Other")
        {
            _root = root;
            // Runs the GameHost assembly through dotnet, with stdin and stdout redirected.
            _process = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { typeof(Host).Assembly.Location, "--game", root, "--conductor", conductor, "--username", username },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            })!;
            // Output arrives on another thread, so it is appended under the same lock that Printed
            // and State read it with.
            _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
        }

        // Runs this game's frames meanwhile, as the other game runs its own.
        public bool Printed(string text, float timeoutSeconds = 30) =>
            Host.RunUntil(() => { lock (_output) return _output.ToString().Contains(text); }, timeoutSeconds);

        /// <summary>
        /// One command per line on the game's standard input.
        /// </summary>
        public void Send(string command) => _process.StandardInput.WriteLine(command);

        // The state of the Discord authorization the game opened in the browser.
        public string State { get { lock (_output) return Regex.Match(_output.ToString(), "&state=(\\w+)").Groups[1].Value; } }

        public void Dispose()
        {
            // Kills the whole process tree and waits for it to exit before the folder is deleted.
            _process.Kill(true);
            _process.WaitForExit();
            Directory.Delete(_root, true);
        }
    }
}
