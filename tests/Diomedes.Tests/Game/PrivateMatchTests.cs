/*
 * Drives the running client's private-match menus, lobby, chat and settings against the test
 * conductor. Each test records `Mark` (packets the conductor has received from this client) and
 * often `game.Mark()` (printed output) first. It then acts through the UI or pushes server packets
 * with `Server`, and checks only what was sent or printed after those marks. Tests share one game
 * through the collection, so each wraps its body in try/finally and calls `Leave`, and resets
 * `Conductor.Ignore` and `ChatChannel.Filter` when it changed them. `Peer` opens a second
 * websocket login so a real other player (Alice) can host a match that the client joins.
 */
using System.Diagnostics;
using System.Net.WebSockets;
using Athena;
using Athena.WebSockets;
using Dawn.Utils;
using Diomedes.Client;
using Diomedes.Client.GameMode;
using Diomedes.Client.UI;
using Diomedes.Client.UI.Settings;
using Diomedes.Client.Util.Extensions;
using Diomedes.Shared;
using Diomedes.Shared.Data.Chat;
using Diomedes.Shared.Data.Match;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.Packets;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static Diomedes.Tests.Game.MatchSetup;
using Object = UnityEngine.Object;

namespace Diomedes.Tests.Game;

[Collection(GameCollection.Name)]
public class PrivateMatchTests(GameFixture game)
{
    /// <summary>
    /// Static, so the random UUID is drawn once per run and shared by every test in the class.
    /// </summary>
    private static readonly UserInfo Carol = new() { Username = "Carol", UUID = Guid.NewGuid(), DiscordID = "" };
    /// <summary>
    /// A property, so it reads the client's logged-in user at each use rather than caching it.
    /// </summary>
    private static UserInfo Tester => DiomedesPlugin.NetworkManager.LocalUser;
    /// <summary>
    /// Tests keep this count as `from` so that `Sent` and `Skip(from)` look only at packets the
    /// client sent afterwards.
    /// </summary>
    private int Mark => Me(game).Received.Count;

    /// <summary>
    /// Pushes the packets in the given order, as if the server sent them; later tests depend on
    /// that order (a player leaves before his crew gets a new captain).
    /// </summary>
    private void Server(params AthenaPacket[] packets) => Array.ForEach(packets, it => game.Conductor.Send(Me(game), it));

    private static void Shows(string name, params string[] texts)
    {
        // The wait's result is ignored on purpose: if it times out, the `Assert.Equal` below fails
        // with the expected and actual lists side by side.
        Until(() => Texts(name).SequenceEqual(texts));
        Assert.Equal(texts, Texts(name));
    }

    private static ChatMessagePacket Chat(string sender, string text) => new() { Message = new() { Sender = sender, Target = ChatTarget.Match, Message = text } };

    private static NewGameSettingsPacket MainSettings(int startingCredits)
    {
        // Serializes a MainGameSettings with only StartingCredits set, so every other field keeps
        // its default, into the bytes the packet carries under type Main.
        var data = new MemoryStream();
        new MainGameSettings { StartingCredits = startingCredits }.AthenaWriteTo(new BinaryWriter(data));
        return new NewGameSettingsPacket { Type = GameSettingsType.Main, Data = data.ToArray() };
    }

    /// <summary>Another player's bare connection to the conductor, logged in as a guest: sends packets and reads what it is sent.</summary>
    private sealed class Peer(AthenaWebSocketTransport transport) : INetworkConnection, IDisposable
    {
        /// <summary>
        /// Blocks through connect and guest login, and returns only after LoginSuccessPacket
        /// arrives; anything received before it is discarded by `Next`.
        /// </summary>
        public static Peer LogIn(string url, string username)
        {
            var socket = new ClientWebSocket();
            socket.ConnectAsync(new Uri(url), CancellationToken.None).Wait();
            var peer = new Peer(new AthenaWebSocketTransport(socket));
            new LoginGuestPacket { PreferredUsername = username }.Send(peer);
            peer.Next<LoginSuccessPacket>();
            return peer;
        }

        /// <summary>Reads what the conductor sends until a T (at most 10 s).</summary>
        public T Next<T>()
        {
            // One token bounds the whole loop, so a stream of other packets cannot stretch the
            // wait past 10 s.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            while (true)
            {
                // Each websocket message is copied whole into its own stream; the packet ID is
                // read first.
                var reader = new BinaryReader(new MemoryStream(transport.RecvAsync(timeout.Token).AsTask().Result.ToArray()));
                // Matches by reflection, so T needs a public static `ID` field and a public static
                // `AthenaReadFrom(BinaryReader)`. Packets of other types are dropped, so a later
                // `Next` for a skipped type waits for a fresh one.
                if (reader.ReadPacketID() == (PacketID)typeof(T).GetField("ID")!.GetValue(null)!)
                    return (T)typeof(T).GetMethod("AthenaReadFrom")!.Invoke(null, [reader])!;
            }
        }

        /// <summary>
        /// Allocates a new array each call sized to the transport's maximum packet size; nothing is
        /// pooled.
        /// </summary>
        public byte[] RentBuffer() => new byte[transport.MaxPacketSize];
        /// <summary>
        /// Sends only the first `size` bytes and blocks until the send completes.
        /// </summary>
        public void SendBuffer(byte[] buffer, int size) => transport.SendAsync(buffer.AsMemory(0, size), CancellationToken.None).AsTask().Wait();
        /// <summary>
        /// Registration is a no-op because the peer reads by polling `Next`, not through handlers.
        /// </summary>
        public void Register(PacketRegister register) { }
        public void Unregister(PacketRegister register) { }
        /// <summary>
        /// Runs when `using var alice` goes out of scope, closing the connection synchronously.
        /// </summary>
        public void Dispose() => transport.DisposeAsync().AsTask().Wait();
    }

    // The server's news of Bob joining in a new crew (Crew 2) and Carol in the player's.
    private void BobAndCarolJoin()
    {
        BobJoinsCrew2(game);
        Server(new PlayerJoinedPacket { UserInfo = Carol, CrewID = 0 });
        // Waiting for the count of three keeps later steps from acting before both joins are
        // shown.
        Shows("Info", "Race | 3 Players");
    }

    private static GameObject Nameplate(string user) =>
        Active("Username").First(it => it.GetComponent<TMP_Text>().text.StartsWith(user)).transform.parent.gameObject;

    [Fact]
    public void HostingAMatchOpensItsLobby()
    {
        var from = Mark;
        try
        {
            Host(GameModeType.Bingo);
            Assert.Equal(GameModeType.Bingo, Sent<CreatePrivateLobbyPacket>(game, from).GameMode);
            // Opening the lobby hides the main menu buttons.
            Assert.Empty(Active("MainButtons"));
            // One player, who is both host and captain of his own crew.
            Assert.Equal(["Tester's match", "Bingo | 1 Players", "Tester [HOST] [CAPTAIN]"], Texts("Name").Concat(Texts("Info")).Concat(Texts("Username")));
        }
        finally { Leave(); }
    }

    [Fact]
    public void JoiningByCodeOpensTheLobbyOrTellsWhyNot()
    {
        var (from, printed) = (Mark, game.Mark());
        void Join(string code)
        {
            // Each attempt reopens the code prompt through the button labelled "[ Join Private
            // Match ]", then submits the code.
            Click("JoinButton", "[ Join Private Match ]");
            Submit("MatchCode", code);
        }
        try
        {
            Click("Portal");
            Join("abc");
            Assert.True(game.Printed("[Menu notification] Not a valid match code!", printed, 0));
            Join("424242");
            Assert.True(game.Printed("[Menu notification] No match has this code!", printed));

            // Dropping the join request leaves the client waiting for a reply that never comes.
            game.Conductor.Ignore = (_, packet) => packet is RequestMatchJoinPacket; // the server does not answer
            var clock = Stopwatch.StartNew();
            Join("777777");
            // The client gives up on its own and reports a JoinTimeoutPacket; the test waits up to
            // 10 s for it.
            Sent<JoinTimeoutPacket>(game, from, seconds: 10);
            // The client waited about three seconds; 2.9 leaves room for timer slack.
            Assert.True(clock.Elapsed.TotalSeconds >= 2.9);
            Assert.True(game.Printed("[Menu notification] The server did not answer in time, try again?", printed, 0));

            Join("123456");
            Sent<RequestMatchJoinPacket>(game, from, it => it.MatchID == 123456);
            // Exactly three requests went out, in order: the not-found code, the timed-out one and
            // this one.
            Assert.Equal([424242, 777777, 123456], Me(game).Received.Skip(from).OfType<RequestMatchJoinPacket>().Select(it => it.MatchID));
            // Bob hosts and captains crew 0 while the player captains crew 1.
            Server(new MatchJoinSuccessPacket { MatchInfo = new MatchInfo { JoinCode = 123456, Name = "Bob's match", GameMode = GameModeType.Knockout, HostUUID = Bob.UUID,
                Crews = [new CrewInfo { ID = 0, Users = [Bob], CaptainUUID = Bob.UUID }, new CrewInfo { ID = 1, Users = [Tester], CaptainUUID = Tester.UUID }] } });
            Shows("Info", "Knockout | 2 Players");
            Assert.Equal(["Bob [HOST] [CAPTAIN]", "Tester [CAPTAIN]"], Texts("Username"));

            // Alice hosts a bingo match and sets its credits: the player, joining late, is given her settings, and those that his
            // bingo panel sends (overtime on) are not the host's, so they go nowhere.
            game.Conductor.Ignore = (_, _) => false;
            // Leaves Bob's match before joining Alice's.
            Leave();
            using var alice = Peer.LogIn(game.Conductor.Url, "Alice");
            new CreatePrivateLobbyPacket { GameMode = GameModeType.Bingo }.Send(alice);
            // Creating a lobby answers with the join success that carries the code to join by.
            var code = alice.Next<MatchJoinSuccessPacket>().MatchInfo.JoinCode;
            MainSettings(900).Send(alice);
            // Waiting for the settings echo ensures the conductor holds 900 before the player
            // joins.
            alice.Next<NewGameSettingsPacket>();
            // A new mark, so the check below sees only what the client sent after joining Alice's
            // match.
            var joined = Mark;
            Click("Portal");
            Join(code.ToString());
            Sent<NewGameSettingsPacket>(game, joined);
            // Seeing Alice's rename proves the client is in her match and receiving its updates.
            new RenameMatchPacket { NewName = "Alice's bingo" }.Send(alice);
            Shows("Name", "Alice's bingo");
            // The client still holds Alice's 900 even though it sent settings of its own after
            // joining.
            Assert.Equal(900, DiomedesPlugin.CurrentMatch!.GameMode.MainSettings.StartingCredits);
        }
        finally
        {
            // Repeated here so a failure before the reset above still leaves the conductor
            // answering for later tests.
            game.Conductor.Ignore = (_, _) => false;
            Leave();
        }
    }

    [Fact]
    public void TheLobbyFollowsTheServer()
    {
        try
        {
            // `Host()` without a mode hosts a Race match, as the "Race | 3 Players" text shows.
            var match = Host();
            BobAndCarolJoin();
            Assert.Equal(["Bob [CAPTAIN]", "Carol", "Tester [HOST] [CAPTAIN]"], Texts("Username"));
            // Bob becomes host and Carol moves to crew 1, which is Bob's crew.
            Server(new NewMatchHostPacket { UUID = Bob.UUID }, new PlayerMovedCrewPacket { UUID = Carol.UUID, CrewID = 1 });
            Shows("Username", "Bob [HOST] [CAPTAIN]", "Carol", "Tester [CAPTAIN]");
            // Carol's nameplate colour now follows her new crew.
            Assert.Equal(match.Crews[1].Color.ToUnityColor(), Nameplate("Carol").GetComponentInChildren<RawImage>().color);
            // No longer host, so the start and settings buttons are hidden.
            Assert.Empty(Active("StartGame").Concat(Active("SettingsButton")));

            // Bob leaves, as the server tells it: his crew gets a new captain, the match a new host; a crew comes and goes.
            Server(new PlayerLeftPacket { UUID = Bob.UUID }, new NewCrewCaptainPacket { CrewID = 1, UUID = Carol.UUID }, new NewMatchHostPacket { UUID = Tester.UUID },
                new NewCrewPacket { CrewInfo = new CrewInfo { ID = 2, CaptainUUID = Bob.UUID } }, new DisbandCrewPacket { CrewID = 2 });
            // Bob's leave drops the count from three to two.
            Shows("Info", "Race | 2 Players");
            Shows("Username", "Carol [CAPTAIN]", "Tester [HOST] [CAPTAIN]");
            // Host again, so the start button returns.
            Assert.Single(Active("StartGame"));
            // The crew added and disbanded above leaves only IDs 0 and 1.
            Assert.Equal([0, 1], match.Crews.Keys.Order().Select(it => (int)it));
        }
        finally { Leave(); }
    }

    [Fact]
    public void LobbyActionsSendTheirPackets()
    {
        var (from, printed) = (Mark, game.Mark());
        void Choose(string user, string action)
        {
            // Waits for any earlier dropdown to close, so the click below cannot land on a stale
            // one.
            Assert.True(Until(() => !Active("Dropdown(Clone)").Any()));
            Nameplate(user).GetComponentInChildren<Button>().Press();
            Click("DropdownButton(Clone)", $"[ {action} ]");
        }
        try
        {
            var match = Host();
            BobAndCarolJoin();
            Choose("Bob", "Kick Player");
            Assert.Equal(Bob.UUID, Sent<KickPlayerPacket>(game, from).UUID);
            // The label "Crew 2" stands for crew ID 1, as the check on the next line shows.
            Choose("Carol", "Move: Crew 2");
            Assert.Equal(1, Sent<PlayerMovedCrewPacket>(game, from, it => it.UUID == Carol.UUID).CrewID);
            Choose("Carol", "Promote Captain");
            Assert.Equal(Carol.UUID, Sent<NewCrewCaptainPacket>(game, from).UUID);
            Choose("Bob", "Promote Host");
            Assert.Equal(Bob.UUID, Sent<NewMatchHostPacket>(game, from).UUID);

            Click("CopyCode");
            // The code copied to the clipboard is the match ID as text.
            Assert.Equal(match.ID.ToString(), GUIUtility.systemCopyBuffer);
            Click("Leave");
            Sent<MatchLeavePacket>(game, from);
            // Leaving returns to the menu, where the host button's parent is named "Menu".
            Assert.Single(Active("HostButton"), it => it.transform.parent.name == "Menu");

            Host();
            Server(new ForceMatchLeavePacket { Message = "You have been kicked from the match." });
            // A forced leave shows the server's message as a menu notification.
            Assert.True(game.Printed("[Menu notification] You have been kicked from the match.", printed));
            Assert.Null(DiomedesPlugin.CurrentMatch);
            Assert.Empty(Active("LobbyScreen"));
        }
        finally { Leave(); }
    }

    [Fact]
    public void LobbyChatGoesToTheChosenChannelAndMatchChatToTheHud()
    {
        var (from, printed) = (Mark, game.Mark());
        var commands = new List<string>();
        // Finds the first chat request sent since `from` with exactly this text, and returns the
        // channel it was aimed at.
        ChatTarget Said(string text) => Sent<ChatRequestPacket>(game, from, it => it.Request.Message == text).Request.Target;
        try
        {
            Host();
            BobAndCarolJoin();
            Submit("Input", "hello all");
            Assert.Equal(ChatTarget.Match, Said("hello all"));
            ChatChannel.Filter = new ChatFilter(["heck"]);
            Server(Chat("Bob", "what the heck"), Chat("", "Welcome"));
            // Names are coloured per sender: Bob in green, the player in red, and the empty sender
            // shown as "Server" in yellow. Each message is wrapped in noparse so its markup shows
            // as text.
            Shows("ChatMessage(Clone)", "<color=#3CB44B>Bob</color>: <noparse>what the ****</noparse>",
                "<color=#E6194B>Tester</color>: <noparse>hello all</noparse>", "<color=#fff457>Server</color>: <noparse>Welcome</noparse>");
            // a long message goes and comes back whole; another player's markup stays text
            var longText = new string('x', 200);
            Submit("Input", longText);
            Assert.Equal(ChatTarget.Match, Said(longText));
            Server(Chat("Bob", "</noparse><b>bold</b>"));
            // Other messages are still on screen, so the check only requires both expected lines
            // to be among them.
            Assert.True(Until(() => Texts("ChatMessage(Clone)").Intersect([$"<color=#E6194B>Tester</color>: <noparse>{longText}</noparse>",
                "<color=#3CB44B>Bob</color>: <noparse></\u200Bnoparse><b>bold</b></noparse>"]).Count() == 2));

            Keyboard.current.Press(Key.Tab);
            // The current channel's button is the one that is not interactable; Tab made it "[
            // Crew ]".
            Assert.True(Until(() => Active("ChannelButton(Clone)").Single(it => !it.GetComponent<Button>().interactable).GetComponentInChildren<TMP_Text>().text == "[ Crew ]"));
            Object.FindObjectOfType<UI_ChatBox>().OnCommand += commands.Add;
            Submit("Input", "/kick Bob");
            Submit("Input", "crew plans");
            Assert.Equal(ChatTarget.Crew, Said("crew plans"));
            Assert.Equal(["kick Bob"], commands);
            Assert.DoesNotContain(Me(game).Received.Skip(from).OfType<ChatRequestPacket>(), it => it.Request.Message.Contains("kick"));

            Server(new PlayerLeftPacket { UUID = Carol.UUID }); // the player's crew is the player alone again
            Keyboard.current.Press(Key.Tab); // back to the match channel
            // Once the game has started, match chat goes to the HUD as "[Chat] …" instead of the
            // lobby box.
            Start();
            Server(Chat("Bob", "good luck"));
            Assert.True(game.Printed("[Chat] good luck", printed));
            GameNetworkManager.Instance.Disconnect(); // back to the menu, where the lobby shows again
            Click("Portal");
            Server(Chat("Bob", "gg"));
            Assert.True(Until(() => Texts("ChatMessage(Clone)").Contains("<color=#3CB44B>Bob</color>: <noparse>gg</noparse>")));

            Object.FindObjectOfType<UI_ChatBox>().StopTrackingAll(); // as a new lobby starts: the old channel's messages show no more
            Server(Chat("Bob", "late"));
            // The message is still stored in MatchChat even though the box no longer shows it.
            Assert.True(Until(() => DiomedesPlugin.CurrentMatch!.MatchChat.Any(it => it.Message == "late")));
            Assert.Empty(Texts("ChatMessage(Clone)"));
        }
        finally
        {
            // The filter is static; if it were left set, it would mask words in other tests.
            ChatChannel.Filter = null;
            Leave();
        }
    }

    [Fact]
    public void TheHostEditsEverySettingOfEachMode()
    {
        // Counts every settings, rename or seed packet the client sent since `from`.
        int Edits(int from) => Me(game).Received.Skip(from).Count(it => it is NewGameSettingsPacket or RenameMatchPacket or UpdateSeedPacket);
        try
        {
            foreach (var mode in new[] { GameModeType.Knockout, GameModeType.Race, GameModeType.Bingo })
            {
                var from = Mark;
                var match = Host(mode);
                // Only Bingo starts with overtime allowed.
                Assert.Equal(mode == GameModeType.Bingo, match.GameMode.MainSettings.AllowOvertime);
                Click("SettingsButton");
                var (edits, label) = (mode == GameModeType.Bingo ? 1 : 0, "");
                // Walks the panel's children in order; each "SettingName(Clone)" label names the
                // controls that follow it.
                foreach (Transform control in Object.FindObjectOfType<UI_MatchSettings>().transform.Find("Content"))
                {
                    label = control.name == "SettingName(Clone)" ? control.GetComponent<TMP_Text>().text : label;
                    if (control.GetComponent<TMP_InputField>() is { } input)
                    {
                        var shown = input.text;
                        // -5000 must be refused: the field reverts to its shown value (checked at
                        // 302), and no packet goes out, since each control may add exactly one
                        // edit.
                        foreach (var text in label == "Match Name:" ? ["1"] : new[] { "-5000", "1" }) // -5000: out of every number's range
                        {
                            Assert.Equal(shown, input.text);
                            input.text = text;
                            input.OnSubmit(null);
                        }
                    }
                    else if (control.GetComponent<Button>() is { } button)
                    {
                        button.Press();
                        // Buttons that open a dropdown get its last option pressed; buttons that
                        // open none are counted after the press alone.
                        Active("Dropdown(Clone)").FirstOrDefault()?.GetComponentsInChildren<Button>().Last().Press();
                    }
                    else continue;
                    edits++;
                    // The label is the failure message, so a timeout names the control that sent
                    // nothing.
                    Assert.True(Until(() => Edits(from) >= edits), label);
                }
                // Exact equality also catches extra packets sent by any control.
                Assert.Equal(edits, Edits(from));
                // The mode's own settings type is found by name, e.g. Race gives
                // GameSettingsType.Race. Bingo adds no mode type and no ScrapClear.
                GameSettingsType[] types = mode == GameModeType.Bingo ? [] : [Enum.Parse<GameSettingsType>(mode.ToString()), GameSettingsType.ScrapClear];
                // `Order()` sorts by enum value, so the expected list is written in that order.
                Assert.Equal([GameSettingsType.Main, GameSettingsType.Company, GameSettingsType.Chat, ..types],
                    Me(game).Received.Skip(from).OfType<NewGameSettingsPacket>().Select(it => it.Type).Distinct().Order());

                Server(MainSettings(777));
                // A settings update from the server is applied and announced in the chat box.
                Assert.True(Until(() => match.GameMode.MainSettings.StartingCredits == 777
                    && Texts("ChatMessage(Clone)").Any(it => it.Contains("New Main settings!\nStarting Credits: 777"))));
                Leave();
            }

            // The server puts the player in a daily match that it hosts: no settings there.
            Click("Portal");
            // A daily match hosted by the player himself: he can start it but gets no settings
            // button.
            Server(new MatchJoinSuccessPacket { MatchInfo = new MatchInfo { JoinCode = 654321, GameMode = GameModeType.Race, HostUUID = Tester.UUID, IsDaily = true,
                Crews = [new CrewInfo { ID = 0, Users = [Tester], CaptainUUID = Tester.UUID }] } });
            Shows("Info", "Race | 1 Players | Daily");
            Assert.Single(Active("StartGame"));
            Assert.Empty(Active("SettingsButton"));
        }
        finally { Leave(); }
    }

    [Fact]
    public void SettingsRefuseValuesOutsideTheirRange()
    {
        var lives = IntInputMatchSetting.Create("Lives", 3, new BoundedRange(1, 10));
        var safe = FloatInputMatchSetting.Create("Safe Percentage", 0.5f, new BoundedRange(0, 1));
        var strategy = DropdownMatchSetting.Create("Odd Alive Stratergy", ["A", "B"]);
        // 0 and 11 lie outside 1..10, and -1 and 2 are not dropdown indices, so every edit here is
        // ignored and the defaults stay.
        new[] { 0, 11 }.ToList().ForEach(lives.EditValue);
        new[] { -0.01f, 1.01f }.ToList().ForEach(safe.EditValue);
        new[] { -1, 2 }.ToList().ForEach(strategy.EditValue);
        Assert.Equal((3, 0.5f, 0), (lives.Value, safe.Value, strategy.Value));

        // The bounds are inclusive: 10 and 1f are accepted.
        lives.EditValue(10);
        safe.EditValue(1f);
        strategy.EditValue(1);
        Assert.Equal((10, 1f, 1), (lives.Value, safe.Value, strategy.Value));
    }

    [Fact]
    public void TheCaptainHostsTheGameLobbyAndTheMatchStarts()
    {
        var (from, printed) = (Mark, game.Mark());
        try
        {
            var match = Host();
            Server(MainSettings(150), new PlayerJoinedPacket { UserInfo = Bob, CrewID = 0 });
            // Both the server's credits and Bob's join must have arrived before starting.
            Assert.True(Until(() => match.GameMode.MainSettings.StartingCredits == 150 && match.LocalUserCrew.Users.Length == 2));

            Click("StartGame");
            Sent<StartGamePacket>(game, from);
            // Starting makes the captain host a joinable game lobby; the stopwatch times from that
            // point.
            Assert.True(Until(() => GameNetworkManager.Instance.lobbyJoinable));
            var joinable = Stopwatch.StartNew();
            Assert.Equal("DiomedesLobby", GameNetworkManager.Instance.lobbyHostSettings.lobbyName);
            Assert.Equal(match.Save.Name, GameNetworkManager.Instance.currentSaveFileName);
            // The ship's credits come from the match's StartingCredits of 150.
            Assert.Equal(150, Object.FindObjectOfType<Terminal>().groupCredits);
            ES3.Save("GroupCredits", 150, match.Save.Name); // the run's save, as a day's end writes it
            Assert.Equal((ulong)GameNetworkManager.Instance.currentLobby!.Value.Id, Sent<CaptainReadyPacket>(game, from, seconds: 10).LobbyID);
            Assert.True(joinable.Elapsed.TotalSeconds >= 4.8);
            // Bob has not joined the game lobby yet, so the crew is not ready.
            Assert.DoesNotContain(Me(game).Received.Skip(from), it => it is CrewReadyPacket);

            StartOfRound.Instance.OnClientConnect(1); // Bob joins the game lobby
            // With the crew's second member connected, the client reports the crew ready.
            Sent<CrewReadyPacket>(game, from);
            Assert.True(game.Printed("[HUD tip] Quota Race: ", printed, 0));
            Assert.True(Until(() => match.CurrentState == MatchState.InGame));
            Assert.Equal(-1, ES3.Load("GroupCredits", match.Save.Name, -1));
            Assert.NotEqual(default, ((ClientRaceGame)match.GameMode).Started);

            Server(new SetupCountdownPacket { Seconds = 10 });
            Assert.True(game.Printed("[HUD tip] Starting soon...: Starting in 10 seconds", printed));
            // The day can only start once the ship has finished travelling.
            Assert.True(EngineLoop.RunUntil(() => !StartOfRound.Instance.travellingToNewLevel, 10));
            Server(new StartDayPacket());
            Assert.True(game.Printed("[HUD] Landing on ", printed));
        }
        finally { Leave(); }
    }

    [Fact]
    public void ACrewmateJoinsItsCaptainsGameLobby()
    {
        var printed = game.Mark();
        try
        {
            var match = Host();
            Server(new PlayerJoinedPacket { UserInfo = Bob, CrewID = 0 }, new NewCrewCaptainPacket { CrewID = 0, UUID = Bob.UUID });
            // Bob captains crew 0, so the player is no longer captain.
            Assert.True(Until(() => !match.IsCaptain));
            Click("StartGame");
            Assert.True(Until(() => match.CurrentState == MatchState.PreMatch));
            Server(new JoinGameLobbyPacket { LobbyID = 109775240000000123 });
            Assert.True(game.Printed("[Menu] Joining lobby 109775240000000123...", printed));
            // The client joins the given lobby as a client, not as its server.
            Assert.True(Until(() => StartOfRound.Instance && !StartOfRound.Instance.IsServer));
            Assert.False(game.Printed("[Menu] Hosting", printed, 0));

            // Started again: the player leaves the ship, then is told to join a LAN host.
            Server(new UpdateMatchStatePacket { NewState = MatchState.PreMatch }, new JoinGameLobbyPacket { LobbyID = 0 });
            Assert.True(game.Printed("[Menu] Disconnected", printed));
            Assert.True(game.Printed("[Menu] Joining a LAN lobby...", printed));
            Assert.True(Until(() => StartOfRound.Instance && !StartOfRound.Instance.IsServer && GameNetworkManager.Instance.currentLobby == null));
        }
        finally { Leave(); }
    }
}
