// Stand-in for the Diomedes conductor (a game's server, not rebuilt): a WebSocket server on 127.0.0.1 at /client speaking the
// Athena packets of Diomedes.Shared. It logs clients in, keeps private matches, their crews and their host's settings (given to a
// player who joins), and relays what a client sends for its match as the packet the client code handles. Game rules (winners,
// leaderboards, lives) are sent by its operator or a test.
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Channels;
using Athena;
using Athena.WebSockets;
using Diomedes.Shared;
using Diomedes.Shared.Data;
using Diomedes.Shared.Data.Chat;
using Diomedes.Shared.Data.Match;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.GameMode.Race;
using Diomedes.Shared.Packets;
using Diomedes.Shared.Util;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Conductor;

public class ConductorOptions
{
    public string Version { get; set; } = "0.9.1";
    public string DiscordClientID { get; set; } = string.Empty;
    /// <summary>When set, guest logins are refused with this reason.</summary>
    public LoginFailReason? RefuseGuests { get; set; }
}

/// <summary>One connected client: the packets it sent, its login and its match.</summary>
public sealed class ConductorClient(int number, INetworkTransport transport) : INetworkConnection
{
    private readonly Channel<byte[]> _outbox = Channel.CreateUnbounded<byte[]>();
    private readonly List<AthenaPacket> _received = new();

    public int Number { get; } = number;
    public UserInfo? User { get; internal set; }
    public ConductorMatch? Match { get; internal set; }
    public IReadOnlyList<AthenaPacket> Received { get { lock (_received) return _received.ToArray(); } }

    internal void Add(AthenaPacket packet) { lock (_received) _received.Add(packet); }

    public byte[] RentBuffer() => new byte[transport.MaxPacketSize];
    public void SendBuffer(byte[] buffer, int size) => _outbox.Writer.TryWrite(buffer[..size]);
    void INetworkConnection.Register(PacketRegister register) => throw new NotSupportedException();
    void INetworkConnection.Unregister(PacketRegister register) => throw new NotSupportedException();

    internal async Task WriteLoop(CancellationToken token)
    {
        try
        {
            await foreach (var packet in _outbox.Reader.ReadAllAsync(token))
                await transport.SendAsync(packet, token);
        }
        catch (Exception) { }
    }

    internal void Close() => _outbox.Writer.TryComplete();

    public override string ToString() => $"#{Number}{(User is null ? "" : " " + User.Username)}";
}

/// <summary>A private match: its crews (the users in each), its members' connections and its state.</summary>
public sealed class ConductorMatch
{
    private static readonly string[] Colors = ["#e6194b", "#3cb44b", "#4363d8", "#f58231", "#911eb4", "#42d4f4", "#f032e6", "#bfef45"];

    public int JoinCode { get; init; }
    public string Name { get; set; } = string.Empty;
    public GameModeType GameMode { get; init; }
    public Guid HostUUID { get; set; }
    public int Seed { get; set; }
    public MatchState State { get; set; }
    public List<CrewInfo> Crews { get; } = new();
    public List<ConductorClient> Members { get; } = new();
    public HashSet<byte> ReadyCrews { get; } = new();
    internal Dictionary<byte, int> QuotasPassed { get; } = new();
    internal Dictionary<GameSettingsType, NewGameSettingsPacket> Settings { get; } = new(); // the host's latest of each type

    public CrewInfo? CrewOf(Guid uuid) => Crews.FirstOrDefault(it => it.Users.Any(u => u.UUID == uuid));

    internal CrewInfo NewCrew(UserInfo captain)
    {
        var id = (byte)(Crews.Count == 0 ? 0 : Crews.Max(it => it.ID) + 1);
        var crew = new CrewInfo { ID = id, Name = $"Crew {id + 1}", Users = [captain], CaptainUUID = captain.UUID, Color = DColor.FromHexCode(Colors[id % Colors.Length]) };
        Crews.Add(crew);
        return crew;
    }

    public MatchInfo ToInfo() => new() { JoinCode = JoinCode, Name = Name, GameMode = GameMode, Crews = Crews.ToArray(), HostUUID = HostUUID };
}

public sealed class ConductorServer(ConductorOptions? options = null) : IAsyncDisposable
{
    private static readonly Dictionary<ushort, Type> PacketTypes = typeof(LoginGuestPacket).Assembly.GetTypes()
        .Where(it => it.IsSubclassOf(typeof(AthenaPacket)) && !it.IsAbstract)
        .ToDictionary(it => ((PacketID)it.GetField("ID")!.GetValue(null)!).ID);

    public static readonly JsonSerializerOptions Json = new()
    {
        IncludeFields = true,
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter(), new ByteArrayConverter() },
    };

    private readonly object _lock = new();
    private readonly List<ConductorClient> _clients = new();
    private readonly Dictionary<int, ConductorMatch> _matches = new();
    private readonly Dictionary<string, UserInfo> _sessions = new(); // session token hash -> user
    private readonly CancellationTokenSource _stop = new();
    private WebApplication? _app;
    private int _nextNumber;

    public ConductorOptions Options { get; } = options ?? new ConductorOptions();
    public int Port { get; private set; }
    public string Url => $"ws://127.0.0.1:{Port}/client";
    public Action<string> Log { get; set; } = Console.WriteLine;

    /// <summary>When true for a received packet, the packet is kept but not handled (a server that does not answer it).</summary>
    public Func<ConductorClient, AthenaPacket, bool> Ignore { get; set; } = (_, _) => false;

    /// <summary>Raised after a received packet was handled.</summary>
    public event Action<ConductorClient, AthenaPacket> PacketReceived = delegate { };

    public IReadOnlyList<ConductorClient> Clients { get { lock (_lock) return _clients.ToArray(); } }
    public IReadOnlyList<ConductorMatch> Matches { get { lock (_lock) return _matches.Values.ToArray(); } }

    /// <summary>Listens on 127.0.0.1 at the given port (0: a free one, see <see cref="Port"/>).</summary>
    public async Task StartAsync(int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Services.AddSingleton<IHostLifetime, NoLifetime>(); // Ctrl+C and SIGTERM end the process, not just the server
        _app = builder.Build();
        _app.UseWebSockets();
        _app.Map("/client", Accept);
        await _app.StartAsync();
        Port = new Uri(_app.Urls.First()).Port;
    }

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        if (_app == null)
            return;
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    /// <summary>Client by its number or username.</summary>
    public ConductorClient? Find(string client) => Clients.FirstOrDefault(it =>
        it.Number.ToString() == client || string.Equals(it.User?.Username, client, StringComparison.OrdinalIgnoreCase));

    /// <summary>Sends a packet to one client, or to every connected client when <paramref name="client"/> is null.</summary>
    public void Send(ConductorClient? client, AthenaPacket packet)
    {
        lock (_lock)
            SendTo(client is null ? _clients : [client], packet);
    }

    /// <summary>Sends a packet to "all" or to a client given by number or username.</summary>
    public void Send(string client, AthenaPacket packet) =>
        Send(client == "all" ? null : Find(client) ?? throw new ArgumentException($"No client {client}"), packet);

    /// <summary>Builds a packet of Diomedes.Shared from its class name and its properties as JSON.</summary>
    public static AthenaPacket CreatePacket(string typeName, string json)
    {
        var type = PacketTypes.Values.FirstOrDefault(it => it.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase))
                   ?? throw new ArgumentException($"No packet type {typeName}");
        return (AthenaPacket)JsonSerializer.Deserialize(json, type, Json)!;
    }

    /// <summary>
    /// Waits until some client has sent a packet of type T (already received ones count) that the filter accepts.
    /// </summary>
    public async Task<T> WaitForAsync<T>(Func<ConductorClient, T, bool>? filter = null, TimeSpan? timeout = null) where T : AthenaPacket
    {
        var found = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Action<ConductorClient, AthenaPacket> check = (client, packet) =>
        {
            if (packet is T p && (filter?.Invoke(client, p) ?? true))
                found.TrySetResult(p);
        };
        PacketReceived += check;
        try
        {
            foreach (var client in Clients)
                foreach (var packet in client.Received)
                    check(client, packet);
            return await found.Task.WaitAsync(timeout ?? TimeSpan.FromSeconds(10));
        }
        finally
        {
            PacketReceived -= check;
        }
    }

    public static string Describe(AthenaPacket packet)
    {
        try
        {
            return $"{packet.GetType().Name} {JsonSerializer.Serialize(packet, packet.GetType(), Json)}";
        }
        catch (Exception)
        {
            return $"{packet.GetType().Name} {{ {string.Join(", ", packet.GetType().GetProperties().Select(it => $"{it.Name} = {it.GetValue(packet)}"))} }}";
        }
    }

    private async Task Accept(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = 400;
            return;
        }

        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        await using var transport = new AthenaWebSocketTransport(socket);
        ConductorClient client;
        lock (_lock)
            _clients.Add(client = new ConductorClient(++_nextNumber, transport));
        var writer = client.WriteLoop(_stop.Token);
        Log($"{client} connected");
        Send(client, new ServerInfoPacket { ServerInfo = new ServerInfo { Version = Options.Version, DiscordClientID = Options.DiscordClientID } });
        try
        {
            while (true)
                Receive(client, await transport.RecvAsync(_stop.Token));
        }
        catch (Exception) { }
        finally
        {
            lock (_lock)
            {
                Leave(client);
                _clients.Remove(client);
            }
            client.Close();
            await writer;
            Log($"{client} disconnected");
        }
    }

    private void Receive(ConductorClient client, ReadOnlyMemory<byte> data)
    {
        AthenaPacket packet;
        try
        {
            using var reader = new BinaryReader(new MemoryStream(data.ToArray()));
            var id = reader.ReadPacketID();
            if (!PacketTypes.TryGetValue(id.ID, out var type))
            {
                Log($"{client} -> unknown packet {id}");
                return;
            }
            packet = (AthenaPacket)type.GetMethod("AthenaReadFrom")!.Invoke(null, [reader])!;
        }
        catch (Exception e)
        {
            Log($"{client} -> unreadable packet: {e.InnerException?.Message ?? e.Message}");
            return;
        }

        Log($"{client} -> {Describe(packet)}");
        lock (_lock)
        {
            client.Add(packet);
            try
            {
                if (!Ignore(client, packet))
                    Handle(client, packet);
            }
            catch (Exception e)
            {
                Log($"error while handling {packet.GetType().Name}: {e}");
            }
        }
        PacketReceived(client, packet);
    }

    private void SendTo(IEnumerable<ConductorClient> clients, AthenaPacket packet)
    {
        foreach (var client in clients.ToArray())
        {
            Log($"{client} <- {Describe(packet)}");
            packet.Send(client);
        }
    }

    private void Handle(ConductorClient client, AthenaPacket packet)
    {
        if (packet is ILoginPacket)
        {
            Login(client, packet);
            return;
        }
        if (client.User is not { } user)
            return;

        switch (packet)
        {
            case CreatePrivateLobbyPacket p:
                Leave(client);
                CreateMatch(client, p.GameMode);
                return;
            case RequestMatchJoinPacket p:
                Leave(client);
                JoinMatch(client, p.MatchID);
                return;
            case MatchLeavePacket:
                Leave(client);
                return;
        }

        if (client.Match is not { } match)
            return;
        var crew = match.CrewOf(user.UUID)!;
        var crewmates = match.Members.Where(it => crew.Users.Any(u => u.UUID == it.User!.UUID));
        switch (packet)
        {
            case ChatRequestPacket p:
                SendTo(p.Request.Target == ChatTarget.Crew ? crewmates : match.Members, new ChatMessagePacket
                {
                    Message = new ChatMessage { Sender = user.Username, Target = p.Request.Target, Message = p.Request.Message }
                });
                break;
            case RenameMatchPacket p:
                match.Name = p.NewName;
                SendTo(match.Members, p);
                break;
            case UpdateSeedPacket p:
                match.Seed = p.NewSeed == 0 ? Random.Shared.Next() : p.NewSeed;
                break;
            case KickPlayerPacket p when match.Members.FirstOrDefault(it => it.User!.UUID == p.UUID) is { } kicked:
                SendTo([kicked], new ForceMatchLeavePacket { Message = "You have been kicked from the match." });
                Leave(kicked);
                break;
            case NewMatchHostPacket p:
                match.HostUUID = p.UUID;
                SendTo(match.Members, p);
                break;
            case PlayerMovedCrewPacket p:
                MoveCrew(match, p);
                break;
            case NewCrewCaptainPacket p when crew.Users.Any(it => it.UUID == p.UUID):
                SetCaptain(match, crew, p.UUID);
                break;
            case StartGamePacket:
                match.State = MatchState.PreMatch;
                match.ReadyCrews.Clear();
                SendTo(match.Members, new UpdateMatchStatePacket { NewState = MatchState.PreMatch });
                break;
            case CaptainReadyPacket p:
                SendTo(crewmates.Where(it => it != client), new JoinGameLobbyPacket { LobbyID = p.LobbyID });
                break;
            case CrewReadyPacket:
                match.ReadyCrews.Add(crew.ID);
                if (match.State == MatchState.PreMatch && match.Crews.Where(it => it.Users.Length > 0).All(it => match.ReadyCrews.Contains(it.ID)))
                {
                    match.State = MatchState.InGame;
                    SendTo(match.Members, new UpdateMatchStatePacket { NewState = MatchState.InGame });
                    SendTo(match.Members.Where(it => it.User!.UUID == match.HostUUID), new GenerateDataRequestPacket { Seed = match.Seed });
                }
                break;
            case NewGameSettingsPacket p when user.UUID == match.HostUUID:
                SendTo(match.Members, match.Settings[p.Type] = p);
                break;
            case RaceGameDataPacket or KnockoutNewQuotaPacket or BingoBoardPacket or StartDayPacket:
                SendTo(match.Members, packet);
                break;
            case BingoChallengeCompletePacket p:
                SendTo(match.Members, new BingoChallengeCompletedPacket { ChallengeID = p.ChallengeID, CrewID = crew.ID });
                break;
            case DayCompletedPacket p when match.GameMode == GameModeType.Race:
                SendTo(match.Members, new RaceCheckpointCompletedPacket { Type = RaceCheckpointType.Day, CrewID = crew.ID, Quota = p.Results.Quota, Day = p.Results.Day });
                break;
            case QuotaCompletedPacket { Results.Passed: true } when match.GameMode == GameModeType.Race:
                var quota = match.QuotasPassed[crew.ID] = match.QuotasPassed.GetValueOrDefault(crew.ID) + 1;
                SendTo(match.Members, new RaceCheckpointCompletedPacket { Type = RaceCheckpointType.Quota, CrewID = crew.ID, Quota = quota });
                break;
        }
    }

    private void Login(ConductorClient client, AthenaPacket packet)
    {
        UserInfo? user = null;
        LoginFailReason? fail = null;
        switch (packet)
        {
            case LoginGuestPacket when Options.RefuseGuests is { } reason:
                fail = reason;
                break;
            case LoginGuestPacket p:
                user = new UserInfo
                {
                    Username = string.IsNullOrEmpty(p.PreferredUsername) ? $"Guest{Random.Shared.Next(1000, 10000)}" : p.PreferredUsername,
                    UUID = Guid.NewGuid(),
                    SteamId = p.SteamID,
                    DiscordID = string.Empty,
                };
                break;
            case LoginSessionPacket p:
                if (!_sessions.TryGetValue(SessionTokenHelpers.HashSessionToken(p.SessionToken), out user))
                    fail = LoginFailReason.SessionTokenFailure;
                break;
            case LoginDiscordPacket p when string.IsNullOrEmpty(p.AuthCode):
                fail = LoginFailReason.DiscordAuthFailed;
                break;
            case LoginDiscordPacket p: // the Discord sign-in service is not rebuilt: any code stands for a new Discord user
                var discordID = Random.Shared.NextInt64(100000000000000000, 999999999999999999).ToString();
                user = new UserInfo { Username = $"Discord{discordID[^4..]}", UUID = Guid.NewGuid(), SteamId = p.SteamID, DiscordID = discordID };
                break;
        }

        if (fail is { } failReason)
        {
            SendTo([client], new LoginFailPacket { Reason = failReason });
            return;
        }

        var token = SessionTokenHelpers.GenerateSessionToken();
        _sessions[SessionTokenHelpers.HashSessionToken(token)] = user!;
        client.User = user;
        SendTo([client], new LoginSuccessPacket { UserInfo = user!, SessionToken = token });
        SendTo([client], new ApplyRestrictionsPacket { Restrictions = ClientRestrictions.Clean });
    }

    private void CreateMatch(ConductorClient client, GameModeType gameMode)
    {
        int code;
        do code = Random.Shared.Next(100000, 1000000);
        while (_matches.ContainsKey(code));

        var match = new ConductorMatch
        {
            JoinCode = code,
            Name = $"{client.User!.Username}'s match",
            GameMode = gameMode,
            HostUUID = client.User.UUID,
            Seed = Random.Shared.Next(),
        };
        match.NewCrew(client.User);
        _matches[code] = match;
        match.Members.Add(client);
        client.Match = match;
        SendTo([client], new MatchJoinSuccessPacket { MatchInfo = match.ToInfo() });
    }

    private void JoinMatch(ConductorClient client, int code)
    {
        if (!_matches.TryGetValue(code, out var match))
        {
            SendTo([client], new MatchJoinFailPacket { Reason = LobbyJoinFailReason.NOT_FOUND });
            return;
        }

        var crew = match.NewCrew(client.User!);
        // the new crew goes out empty: PlayerJoinedPacket adds the player to it on the others' side
        SendTo(match.Members, new NewCrewPacket { CrewInfo = new CrewInfo { ID = crew.ID, Name = crew.Name, CaptainUUID = crew.CaptainUUID, Color = crew.Color } });
        SendTo(match.Members, new PlayerJoinedPacket { UserInfo = client.User!, CrewID = crew.ID });
        match.Members.Add(client);
        client.Match = match;
        SendTo([client], new MatchJoinSuccessPacket { MatchInfo = match.ToInfo() });
        foreach (var settings in match.Settings.Values)
            SendTo([client], settings);
    }

    private void Leave(ConductorClient client)
    {
        if (client.Match is not { } match)
            return;
        var uuid = client.User!.UUID;
        var crew = match.CrewOf(uuid)!;
        match.Members.Remove(client);
        client.Match = null;
        crew.Users = crew.Users.Where(it => it.UUID != uuid).ToArray();
        SendTo(match.Members, new PlayerLeftPacket { UUID = uuid });

        if (crew.Users.Length == 0)
        {
            match.Crews.Remove(crew);
            match.ReadyCrews.Remove(crew.ID);
            SendTo(match.Members, new DisbandCrewPacket { CrewID = crew.ID });
        }
        else if (crew.CaptainUUID == uuid)
        {
            SetCaptain(match, crew, crew.Users[0].UUID);
        }

        if (match.Members.Count == 0)
        {
            _matches.Remove(match.JoinCode);
            return;
        }
        if (match.HostUUID == uuid)
        {
            match.HostUUID = match.Members[0].User!.UUID;
            SendTo(match.Members, new NewMatchHostPacket { UUID = match.HostUUID });
        }
    }

    private void MoveCrew(ConductorMatch match, PlayerMovedCrewPacket packet)
    {
        var from = match.CrewOf(packet.UUID);
        var to = match.Crews.FirstOrDefault(it => it.ID == packet.CrewID);
        if (from is null || to is null || from == to)
            return;

        var user = from.Users.First(it => it.UUID == packet.UUID);
        from.Users = from.Users.Where(it => it != user).ToArray();
        to.Users = [..to.Users, user];
        SendTo(match.Members, packet);
        if (from.CaptainUUID == user.UUID && from.Users.Length > 0)
            SetCaptain(match, from, from.Users[0].UUID);
        if (to.Users.Length == 1)
            SetCaptain(match, to, user.UUID);
    }

    private void SetCaptain(ConductorMatch match, CrewInfo crew, Guid uuid)
    {
        crew.CaptainUUID = uuid;
        SendTo(match.Members, new NewCrewCaptainPacket { CrewID = crew.ID, UUID = uuid });
    }

    private sealed class NoLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    /// <summary>Byte arrays as JSON arrays of numbers (a base64 string is also read).</summary>
    private sealed class ByteArrayConverter : JsonConverter<byte[]>
    {
        public override byte[] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            reader.TokenType == JsonTokenType.String
                ? reader.GetBytesFromBase64()
                : JsonSerializer.Deserialize<int[]>(ref reader)!.Select(it => (byte)it).ToArray();

        /// <summary>
        /// System.Text.Json on its own writes a byte[] as one base64 string. Here it goes out as
        /// numbers, e.g. [1, 2, 255], so packets logged by Describe and packets typed in for
        /// CreatePacket take the same form.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, byte[] value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, value.Select(it => (int)it).ToArray());
    }
}
