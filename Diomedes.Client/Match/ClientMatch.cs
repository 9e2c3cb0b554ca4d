/*
 * Keeps the client's view of one match in step with the server. The constructor copies the
 * starting match info, builds the crew dictionary keyed by crew ID and creates the game-mode
 * object for the match's mode type. It then registers its own packet router and the game mode's
 * handlers on the connection. Each incoming packet is read in a Router lambda and passed to a
 * private handler, which changes Crews, the host, the name or the state and then raises the
 * matching event so listeners can react. Dispose unregisters the router and the game-mode handlers
 * from the stored connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Athena;
using Diomedes.Client.GameMode;
using Diomedes.Client.Saves;
using Diomedes.Shared;
using Diomedes.Shared.Data.Chat;
using Diomedes.Shared.Data.Match;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.Packets;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Unity.Netcode;
using Task = System.Threading.Tasks.Task;

namespace Diomedes.Client.Match;

public class ClientMatch : IPacketHandler, ILogEventEnricher, IDisposable
{
    public readonly ILogger Logger;

    public int ID { get; }
    public string Name { get; set; }
    public GameModeType GameModeType { get; }
    public ClientGameMode GameMode { get; }
    public Guid HostUUID { get; private set; }
    public bool IsDaily { get; private set; }
    public bool IsComp { get; private set; }

    public MatchState CurrentState { get; private set; }

    private INetworkConnection? _conn;

    /// <summary>
    /// Keyed by crew ID. Crews whose Users array is empty stay in the dictionary; AllValidCrews is
    /// the filtered view.
    /// </summary>
    public Dictionary<byte, CrewInfo> Crews { get; }

    public ChatChannel MatchChat { get; private set; }
    public ChatChannel CrewChat { get; private set; }

    /// <summary>
    /// Each event starts with an empty delegate, so handlers can invoke it with no null check even
    /// when nobody subscribed.
    /// </summary>
    public event Action<MatchState> OnStateChanged = delegate { };
    public event Action<UserInfo> OnPlayerJoined = delegate { };
    public event Action<UserInfo> OnPlayerLeft = delegate { };
    public event Action OnMatchRenamed = delegate { };
    public event Action OnNewHost = delegate { };
    public event Action OnPlayerMovedCrew = delegate { };
    public event Action OnNewCaptain = delegate { };

    private static Guid LocalUserUUID => DiomedesPlugin.NetworkManager.LocalUser.UUID;
    public bool IsHost => LocalUserUUID == HostUUID;
    /// <summary>
    /// Both go through GetCrewFor, so reading them throws if the local user is not in any crew.
    /// </summary>
    public bool IsCaptain => LocalUserCrew.CaptainUUID == LocalUserUUID;
    public CrewInfo LocalUserCrew => GetCrewFor(LocalUserUUID);

    /// <summary>
    /// Searches every crew's users and returns null when the UUID is absent. Callers rely on that
    /// null to skip unknown players.
    /// </summary>
    private UserInfo? GetPlayer(Guid uuid) => Crews.SelectMany(it => it.Value.Users).FirstOrDefault(it => it.UUID == uuid);

    public SaveMetadata Save { get; private set; }

    public IEnumerable<KeyValuePair<byte, CrewInfo>> AllValidCrews() => Crews.Where(it => it.Value.Users.Length != 0);

    public IEnumerable<UserInfo> AllPlayers() => Crews.SelectMany(it => it.Value.Users);

    /// <summary>
    /// Uses First, so an unknown UUID throws InvalidOperationException instead of returning null.
    /// </summary>
    public CrewInfo GetCrewFor(Guid uuid) => Crews.Values.First(it => it.Users.Any(uit => uit.UUID == uuid));

    public ClientMatch(MatchInfo matchInfo, INetworkConnection conn)
    {
        ID = matchInfo.JoinCode;
        _conn = conn;
        // Accessing Router here builds the lazily created packet register on first use.
        conn.Register(Router);

        // Passing this as the enricher stamps a MatchId property on every event logged through
        // Logger.
        Logger = DiomedesPlugin.SetupLogging(enricher: this);
        Name = matchInfo.Name;
        GameModeType = matchInfo.GameMode;
        GameMode = matchInfo.GameMode switch
        {
            GameModeType.Knockout => new ClientKnockoutGame(this),
            GameModeType.Race => new ClientRaceGame(this),
            GameModeType.Bingo => new ClientBingoGame(this),
            _ => throw new NotImplementedException()
        };
        GameMode.RegisterNetworkHandlers(conn);
        IsDaily = matchInfo.IsDaily;
        IsComp = matchInfo.IsComp;
        Logger.Debug("Trying to setup crew dictionary: {numberOfCrews}. crews: {crews}", matchInfo.Crews.Length, matchInfo.Crews);
        Crews = new Dictionary<byte, CrewInfo>();
        // The first crew with a given ID wins. For example, crews with IDs 1, 2, 1 leave the first
        // crew 1 and crew 2 in the dictionary, and the second crew 1 is logged and dropped.
        foreach (var crew in matchInfo.Crews)
        {
            if (Crews.TryGetValue(crew.ID, out var existing))
            {
                Logger.Warning("Duplicate crew on ID: {id}! existing: {existing}, crwe: {crew}! skipping", crew.ID, existing, crew);
            }
            else
            {
                Crews[crew.ID] = crew;
            }
        }
        MatchChat = new ChatChannel
        {
            Target = ChatTarget.Match,
            ChannelName = "Match",
        };
        // Match messages also reach the in-game HUD chat, but only while a HUDManager instance
        // exists.
        MatchChat.OnNewMessage += (msg) =>
        {
            if (HUDManager.Instance)
                HUDManager.Instance.AddTextToChatOnServer(msg.Message);
        };
        CrewChat = new ChatChannel
        {
            Target = ChatTarget.Crew,
            ChannelName = "Crew"
        };
        HostUUID = matchInfo.HostUUID;
        // The save is tied to the match ID and is cleared when the match enters InGame.
        Save = DiomedesPlugin.SaveManager.GetOrCreateForMatch(ID);
        Logger.Information("Client has setup Match #{id}! GameMode = {gameMode}, IsHost = {isHost}", ID, GameModeType, IsHost);
    }

    [AthenaPacketHandler]
    private void UpdateMatchState(UpdateMatchStatePacket packet)
    {
        var matchState = packet.NewState;
        // On entering InGame the save is cleared before the game mode starts. An exception from
        // OnGameStart is only logged, so the state change below still happens.
        if (matchState == MatchState.InGame)
        {
            DiomedesPlugin.SaveManager.ClearSave(Save);
            try {
                GameMode.OnGameStart();
            } 
            catch (Exception ex)
            {
                Logger.Error("Something went wrong trying to start the gamemode! Things will be broken!\n{Exception}", ex);
            }
        }
        // Listeners run before CurrentState is updated, so reading CurrentState inside a handler
        // still returns the previous state.
        OnStateChanged(matchState);
        Logger.Information("Server sent new match state. '{current}' -> '{next}'", CurrentState, matchState);
        CurrentState = matchState;
    }

    [AthenaPacketHandler]
    private void HandlePlayerJoinedPacket(PlayerJoinedPacket packet)
    {
        var userInfo = packet.UserInfo;
        var crewId = packet.CrewID;
        // This handler adds only remote players; a packet naming the local user changes nothing.
        if (userInfo.UUID == LocalUserUUID)
        {
            Logger.Warning("Server sent a PlayerJoined packet for the local player, ignoring it!");
            return;
        }
        // The indexer throws KeyNotFoundException for a crew ID the client does not know.
        var crew = Crews[crewId];
        Logger.Debug("Player {player} joined crew {crew}", userInfo, crew);
        // The crew gets a new array with the user appended at the end; the old array is not
        // modified.
        crew.Users = [..crew.Users, userInfo];
        OnPlayerJoined(userInfo);
    }



    [AthenaPacketHandler]
    private void HandleNewCrewPacket(NewCrewPacket packet)
    {
        var crew = packet.CrewInfo;
        Logger.Debug("New crew: {crew}", crew);
        // Unlike the constructor, an existing crew with the same ID is overwritten rather than
        // skipped.
        Crews[crew.ID] = crew;
    }
    [AthenaPacketHandler]
    private void HandleDisbandCrewPacket(DisbandCrewPacket packet)
    {
        var crewId = packet.CrewID;
        // The log call indexes Crews, so an unknown ID throws before Remove runs.
        Logger.Debug("Crew disbanded: {crew}", Crews[crewId]);
        Crews.Remove(crewId);
    }
    [AthenaPacketHandler]
    private void HandleNewMatchHostPacket(NewMatchHostPacket packet)
    {
        var uuid = packet.UUID;
        Logger.Debug("Host changed! {current} -> {new}", HostUUID, uuid);
        HostUUID = uuid;
        OnNewHost();
    }

    [AthenaPacketHandler]
    private void HandleNewCrewCaptainPacket(NewCrewCaptainPacket packet)
    {
        var crewID = packet.CrewID;
        var uuid = packet.UUID;

        var crew = Crews[crewID];
        // GetPlayer may return null here. The captain UUID is stored whether or not that player is
        // in the crew.
        Logger.Debug("New {crewName} captain: {player}", crew.Name, GetPlayer(uuid));
        crew.CaptainUUID = uuid;
        OnNewCaptain();
    }

    [AthenaPacketHandler]
    private void HandleChatMessagePacket(ChatMessagePacket packet)
    {
        var message = packet.Message;
        // Any target other than Match or Crew throws, and the message reaches no channel.
        var chat = message.Target switch
        {
            ChatTarget.Match => MatchChat,
            ChatTarget.Crew => CrewChat,
            _ => throw new ArgumentOutOfRangeException()
        };
        chat.Add(message);
    }

    [AthenaPacketHandler]
    private void HandlePlayerMovedCrewPacket(PlayerMovedCrewPacket packet)
    {
        var uuid = packet.UUID;
        var crewId = packet.CrewID;
        var playerInfo = GetPlayer(uuid);
        if (playerInfo == null)
        {
            Logger.Warning("{uuid} does not exist on the client but the server tried to move their crew?", uuid);
            return;
        }
        
        // The previous crew is found by matching the same UserInfo instance, but removal filters
        // by UUID. Moving a player into their current crew removes them and appends them again at
        // the end.
        var previousCrew = Crews.Values.FirstOrDefault(it => it.Users.Contains(playerInfo));
        if (previousCrew != null)
        {
            previousCrew.Users = previousCrew.Users.Where(it => it.UUID != playerInfo.UUID).ToArray();
        }
        // Throws for an unknown crew ID.
        var nextCrew = Crews[crewId];
        nextCrew.Users = [..nextCrew.Users, playerInfo];
        Logger.Debug("{user} moved: {previousCrewName} -> {nextCrewName}", playerInfo, previousCrew?.Name ?? "null", nextCrew.Name);
        OnPlayerMovedCrew();
    }

    [AthenaPacketHandler]
    private void HandleNewGameSettingsPacket(NewGameSettingsPacket packet)
    {
        GameMode.NewGameSettingsPacket(packet);
    }

    [AthenaPacketHandler]
    private void HandleRenameMatchPacket(RenameMatchPacket packet)
    {
        Name = packet.NewName;
        OnMatchRenamed();
    }

    [AthenaPacketHandler]
    private void HandlePlayerLeftPacket(PlayerLeftPacket packet)
    {
        var uuid = packet.UUID;
        var user = GetPlayer(uuid);
        if (user == null)
        {
            Logger.Warning("Server sent packet for uuid: '{uuid}' to leave, but they aren't in the local client's match?", uuid);
            return;
        }
        var crew = GetCrewFor(uuid);
        Logger.Debug("Player left: {user}", user);
        // Rebuilds the crew's array without the leaving UUID. The removed UserInfo is still passed
        // to listeners.
        crew.Users = crew.Users.ToList().Where(it => it.UUID != uuid).ToArray();
        OnPlayerLeft(user);
    }

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // AddPropertyIfAbsent keeps any MatchId already on the event.
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("MatchId", ID));
    }

    public void Dispose()
    {
        _conn?.Unregister(Router);
        GameMode.UnregisterNetworkHandlers(_conn!);
    }

    private PacketRegister? _router;

    /// <summary>
    /// Built once on first access and cached in _router. Each entry deserializes its packet type
    /// from the reader, calls the matching handler synchronously and returns an already completed
    /// task.
    /// </summary>
    private PacketRegister Router => _router ??= new PacketRegister().RegisterPacket(UpdateMatchStatePacket.ID, (reader, conn) =>
    {
        var packet = UpdateMatchStatePacket.AthenaReadFrom(reader);
        UpdateMatchState(packet);
        return Task.CompletedTask;
    }).RegisterPacket(PlayerJoinedPacket.ID, (reader, conn) =>
    {
        var packet = PlayerJoinedPacket.AthenaReadFrom(reader);
        HandlePlayerJoinedPacket(packet);
        return Task.CompletedTask;
    }).RegisterPacket(NewCrewPacket.ID, (reader, conn) =>
    {
        var packet = NewCrewPacket.AthenaReadFrom(reader);
        HandleNewCrewPacket(packet);
        return Task.CompletedTask;
    }).RegisterPacket(DisbandCrewPacket.ID, (reader, conn) =>
    {
        var packet = DisbandCrewPacket.AthenaReadFrom(reader);
        HandleDisbandCrewPacket(packet);
        return Task.CompletedTask;
    }).RegisterPacket(NewMatchHostPacket.ID, (reader, conn) =>
    {
        var packet = NewMatchHostPacket.AthenaReadFrom(reader);
        HandleNewMatchHostPacket(packet);
        return Task.CompletedTask;
    }).RegisterPacket(NewCrewCaptainPacket.ID, (reader, conn) =>
    {
        var packet = NewCrewCaptainPacket.AthenaReadFrom(reader);
        HandleNewCrewCaptainPacket(packet);
        return Task.CompletedTask;
    }).RegisterPacket(ChatMessagePacket.ID, (reader, conn) =>
    {
        var packet = ChatMessagePacket.AthenaReadFrom(reader);
        HandleChatMessagePacket(packet);
        return Task.CompletedTask;
    }).RegisterPacket(PlayerMovedCrewPacket.ID, (reader, conn) =>
    {
        var packet = PlayerMovedCrewPacket.AthenaReadFrom(reader);
        HandlePlayerMovedCrewPacket(packet);
        return Task.CompletedTask;
    }).RegisterPacket(NewGameSettingsPacket.ID, (reader, conn) =>
    {
        var packet = NewGameSettingsPacket.AthenaReadFrom(reader);
        HandleNewGameSettingsPacket(packet);
        return Task.CompletedTask;
    }).RegisterPacket(RenameMatchPacket.ID, (reader, conn) =>
    {
        var packet = RenameMatchPacket.AthenaReadFrom(reader);
        HandleRenameMatchPacket(packet);
        return Task.CompletedTask;
    }).RegisterPacket(PlayerLeftPacket.ID, (reader, conn) =>
    {
        var packet = PlayerLeftPacket.AthenaReadFrom(reader);
        HandlePlayerLeftPacket(packet);
        return Task.CompletedTask;
    });
}
