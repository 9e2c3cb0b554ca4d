/*
 * Keeps one websocket connection to the conductor server and runs the client's login and match
 * state over it. Connect hands the address to SetupClient on a thread-pool task. SetupClient opens
 * the socket, wraps it in a UnityNetworkConnection and registers Router. It then posts a coroutine
 * to the main thread that calls RunThroughQueue every intervalMs, and waits for the server info
 * packet before logging in. Login tries a stored session token first, then Discord or guest login;
 * the handlers settle _loginAttemptTCS per attempt and _loginFlowTCS for the whole flow, which
 * WaitForNetwork watches. CurrentMatch is created by the join-success packet and torn down by
 * LeaveMatch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Athena;
using Athena.Unity;
using BepInEx.Bootstrap;
using Dawn.Utils;
using Diomedes.Client.Match;
using Diomedes.Client.Networking.Discord;
using Diomedes.Client.Preloader;
using Diomedes.Shared;
using Diomedes.Shared.Data;
using Diomedes.Shared.Data.Match;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.Internal.References;
using Diomedes.Shared.Logging;
using Diomedes.Shared.Packets;
using Serilog;
using Serilog.Events;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using AthenaWebSocketTransport = Athena.WebSockets.AthenaWebSocketTransport;
using ClientWebSocket = System.Net.WebSockets.ClientWebSocket;

namespace Diomedes.Client.Networking;

#pragma warning disable CS1591
/// <summary>
/// Packets reach the [AthenaPacketHandler] methods through the PacketRegister built in Router,
/// which reads each packet by its ID and calls the matching method.
/// </summary>
public class DiomedesNetworkManager : IPacketHandler
{
    // Events
    public event Action<INetworkConnection> OnClientConnect = _ => { };
    /// <summary>
    /// Each event starts with a no-op subscriber, so the code below can invoke it directly without
    /// a null check.
    /// </summary>
    public event Action<ClientMatch> OnJoinMatch = _ => { };
    public event Action<LobbyJoinFailReason> OnMatchJoinFail = _ => { };
    public event Action OnLeaveMatch = () => { };
    
    // Fields
    private ILogger _logger = DiomedesPlugin.SetupLogging<DiomedesNetworkManager>();
    /// <summary>
    /// Assigned in SetupClient once the socket is open; SendPacket, the handlers and DisposeOnQuit
    /// all pass or use it, so they rely on SetupClient having got that far.
    /// </summary>
    private UnityNetworkConnection _conn;
    /// <summary>
    /// Stays null unless WithConnectionLogger is called with Debug or Info.
    /// </summary>
    private IDiomedesLogger? _connectionLogger;
    
    /// <summary>
    /// Goes Disconnected to Connecting at the start of SetupClient, then to Connected once the
    /// connection is wired up. It returns to Disconnected on OnDisconnect, on a failed
    /// ConnectAsync, or on any exception during setup.
    /// </summary>
    public State CurrentState { get; private set; } = State.Disconnected;
    public bool IsConnected => CurrentState == State.Connected;
    
    public UserInfo LocalUser { get; private set; }
    /// <summary>
    /// Only set for login failures other than SessionTokenFailure, which instead just falls back to
    /// a normal login.
    /// </summary>
    public LoginFailReason? LastFailReason { get; private set; } = null;
    
    private TaskCompletionSource<UserInfo> _userTCS = new();
    
    public ClientMatch? CurrentMatch { get; private set; } = null;
    
    public ServerInfo? ServerInfo { get; private set; }
    /// <summary>
    /// Replaced at the start of every SetupClient and completed by OnServerInfoPacket; login does
    /// not begin until it completes.
    /// </summary>
    private TaskCompletionSource<ServerInfo> _infoTCS = new();
    
    /// <summary>
    /// Overwritten as a whole by each ApplyRestrictionsPacket rather than merged.
    /// </summary>
    public ClientRestrictions Restrictions { get; private set; } = ClientRestrictions.Clean;
    public bool HasNonCompetitiveModInstalled { get; private set; } = false;

    internal IAuthStorage AuthStorage { get; init; } 
    
    // Help functions
    public WaitUntil WaitForNetwork()
    {
        // The lambda reads the field on every check, so it follows the TCS that SetupClient
        // creates per attempt. It finishes on failure too, because failures complete the flow with
        // null; callers must read LocalUser or LastFailReason to tell success from failure.
        return new WaitUntil(() => _loginFlowTCS.Task.IsCompleted);
    }

    private (string ip, int port) ParseAddress(string address)
    {
        // Input without a colon keeps the default port 7777. For example, "a:9000" yields ("a",
        // 9000). int.Parse throws on a non-numeric port, and segments after the second are
        // ignored.
        var split = address.Split(':');
        var ip = split[0];
        var port = 7777;
        if (split.Length >= 2)
        {
            port = int.Parse(split[1]);
        }

        return (ip, port);
    }
    
    public void Connect(string address)
    {
        _logger.Information("Connecting to conductor: '{address}'", address);
        // Returns at once; the outcome reaches callers only through WaitForNetwork,
        // OnClientConnect and CurrentState.
        Task.Run(() => SetupClient(new Uri(address)));
    }

    /// <summary>
    /// Leave the match, and cleanup things.
    /// </summary>
    /// <param name="wasForced">Should the server be notified that we left?</param>
    public void LeaveMatch(bool wasForced = false)
    {
        if (CurrentMatch == null)
        {
            _logger.Error("Tried to leave match, but the client isn't in a match?");
            return;
        }
        
        _logger.Information("Leaving match!");

        // A forced leave comes from the server (see ForceMatchLeave), so no leave packet is echoed
        // back.
        if (!wasForced)
            SendPacket(MatchLeavePacket.Instance);

        // cleanup our game, if it wasn't done externally first.
        _matchCleanup();
        _matchCleanup = () => { }; // <-- make this so the next leave match that happens won't re-invoke the cleanup.
        
        // Disposed and cleared before OnLeaveMatch fires, so subscribers already see CurrentMatch
        // as null.
        CurrentMatch.Dispose();
        CurrentMatch = null;
        
        OnLeaveMatch();
    }
    
    /// <summary>
    /// Replaced for each attempt by SendLoginPacketAndWait and settled by OnLoginSuccess or
    /// OnLoginFailPacket, with a user or null.
    /// </summary>
    private TaskCompletionSource<UserInfo> _loginAttemptTCS = new();
    private DiscordAuthenticator? _discordAuth;
    private Action _matchCleanup = () => { };

    [AthenaPacketHandler]
    private void OnLoginSuccess(LoginSuccessPacket packet)
    {
        if (!string.IsNullOrEmpty(packet.SessionToken))
        {
            // With no AuthStorage, the token is simply not kept and the next connection goes
            // straight to a normal login.
            AuthStorage?.SaveSessionToken(packet.SessionToken!);
        }
        
        // TrySetResult lets a repeated success packet be ignored instead of throwing.
        _loginAttemptTCS.TrySetResult(packet.UserInfo);
    }

    [AthenaPacketHandler]
    private void OnApplyRestrictionsPacket(ApplyRestrictionsPacket packet)
    {
        Restrictions = packet.Restrictions;
        
        _logger.Information("Server applied these restrictions:");
        Restrictions.DebugLog(_logger);
    }

    private async Task<UserInfo?> SendLoginPacketAndWait(AthenaPacket packet)
    {
        // The fresh TCS must exist before the packet goes out; a reply handled before this line
        // would complete the previous TCS, and the await below would never finish.
        _loginAttemptTCS = new TaskCompletionSource<UserInfo>();
        packet.Send(_conn);
        return await _loginAttemptTCS.Task;
    }

    [AthenaPacketHandler]
    private void OnLoginFailPacket(LoginFailPacket packet)
    {
        LoginFailReason reason = packet.Reason;
        _logger.Error("Failed to login! {reason}", reason);
        // An expired session fails only this attempt, not the whole login flow, so SetupClient
        // goes on to Discord or guest login.
        if (reason == LoginFailReason.SessionTokenFailure)
        {
            _logger.Information("Session token failure, clearing old session");
            AuthStorage?.ClearSessionToken();
            _loginAttemptTCS.TrySetResult(null);
            return;
        }

        // Any other reason ends the whole flow, which releases WaitForNetwork with a null result.
        LastFailReason = reason;
        _loginFlowTCS.TrySetResult(null);
        _loginAttemptTCS.TrySetResult(null);
    }
    
    [AthenaPacketHandler]
    private void OnJoinGameLobbyPacket(JoinGameLobbyPacket packet)
    {
        if (CurrentMatch == null) 
        {
            _logger.Error("Server tried to make us join a game lobby when the client wasn't in a match??");
            return;
        }

        // The captain creates the game lobby, so a request to join one is ignored for the captain.
        if (CurrentMatch.IsCaptain)
        {
            _logger.Warning("Server tried to make us join a game lobby, but we're the captain.");
            return;
        }

        var lobbyID = packet.LobbyID;
        if (lobbyID == 0)
        {
            _logger.Debug("Server requesting us to join a LAN lobby?");

            // inside Unity CodeStage.AntiCheat there is a "Speed Hack" detection thing,
            // we would encounter it triggering if we ran the normal join procedure of .JoinLobby(....)
            //
            // If we were to use the normal secret codes, some front end mod fails because it was expecting us to manage the menu unpon connecting,
            // via BeginLANJoin()/BeginLANHost(), so the mod broke. 
            MenuManagerRefs.Instance.StartAClient();
            
            return;
        }
        
        // A nonzero ID is treated as a Steam lobby ID and joined through the game's own network
        // manager.
        var lobby = new Lobby(lobbyID);
        GameNetworkManager.Instance.JoinLobby(lobby, lobbyID);
    }

    [AthenaPacketHandler]
    private void OnServerInfoPacket(ServerInfoPacket packet)
    {
        _logger.Debug("ServerInfoPacket");
        ServerInfo = packet.ServerInfo;
        // Completing this task is what lets SetupClient move on from waiting to logging in.
        _infoTCS.SetResult(ServerInfo);
        _logger.Debug(
            "Got server info! Server version is {serverVersion}, Client version is {clientVersion}",
            ServerInfo.Version, PluginInfo.PluginVersion);
    }

    [AthenaPacketHandler]
    private void JoinMatch(MatchJoinSuccessPacket packet)
    {
        // A second join-success packet is dropped, so an existing match is never replaced without
        // LeaveMatch.
        if (CurrentMatch != null)
        {
            _logger.Error("MatchJoinSuccess was sent again, but we're already in a match!");
            return;
        }

        CurrentMatch = new ClientMatch(packet.MatchInfo, _conn);
        OnJoinMatch(CurrentMatch);
    }

    [AthenaPacketHandler]
    private void OnMatchJoinFailPacket(MatchJoinFailPacket packet)
    {
        var reason = packet.Reason;
        _logger.Error("Failed to join match! {reason}", reason);
        OnMatchJoinFail(reason);
    }

    [AthenaPacketHandler]
    private void ForceMatchLeave(ForceMatchLeavePacket packet)
    {
        // Passing true runs the local cleanup without sending a leave packet back to the server
        // that forced it.
        LeaveMatch(true);

        MenuManagerRefs.Instance.DisplayMenuNotification(packet.Message, "[ Okay ]", true);
    }

    [AthenaPacketHandler]
    private void OnCompetitiveModsListPacket(CompetitiveModListPacket packet)
    {
        _logger.Debug("Recieved competitive mods list, {ModCount} mods",  packet.ModGUIDS.Length);
        foreach (var mod in packet.ModGUIDS)
        {
            _logger.Debug("allow: {GUID}", mod);
        }

        // Every loaded BepInEx plugin's GUID is checked against the allow list. For example, with
        // allowed [A, B] and loaded plugins A and C, only C is warned about and the flag becomes
        // true.
        foreach (var value in Chainloader.PluginInfos.Values)
        {
            if (!packet.ModGUIDS.Contains(value.Metadata.GUID))
            {
                HasNonCompetitiveModInstalled = true;
                _logger.Warning("{ModName} is not valid for competitive play", value.Metadata.Name);
            }
        }

        // The flag is never reset, so every later mod list packet sends this packet again.
        if (HasNonCompetitiveModInstalled)
            new NonCompetitiveModInstalledPacket().Send(_conn);
    }

    public void SendPacket(AthenaPacket packet)
    {
        packet.Send(_conn);
    }

    public void WithConnectionLogger(ConnectionLoggerLevel level)
    {
        switch (level)
        {
            case ConnectionLoggerLevel.Debug:
                // Debug keeps all connection log lines under a "C" prefix; Info uses the same
                // wrapper but strips debug lines.
                _connectionLogger = new PrefixWrappedLogger("C", new WrapSerilogLogger(_logger));
                break;
            case ConnectionLoggerLevel.Info:
                _connectionLogger = new RemoveDebugLogsLogger(
                    new PrefixWrappedLogger("C", new WrapSerilogLogger(_logger)));
                break;
            case ConnectionLoggerLevel.Disabled:
                // Disabled leaves any logger set by an earlier call in place rather than clearing
                // it.
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(level), level, null);
        }
    }

    public enum ConnectionLoggerLevel
    {
        Debug,
        Info,
        Disabled
    }
    
    /// <summary>
    /// Lets the compiler treat _discordAuth as non-null after a true result, as the Discord branch
    /// of SetupClient relies on.
    /// </summary>
    [MemberNotNullWhen(true, nameof(_discordAuth))]
    private bool ShouldUseDiscordLogin()
    {
        if (_discordAuth == null)
        {
            _logger.Information("Discord authentication is disabled; Forcing guest authentication.");
            return false;
        }

        // ServerInfo is read here only after SetupClient has awaited _infoTCS; an empty client ID
        // means the server offers no Discord login.
        if (ServerInfo.DiscordClientID == string.Empty)
        {
            _logger.Information("Server does not support discord authentication, falling back to logging in as a guest!");
            return false;
        }
        
        _logger.Information("Discord authentication is OK");
        return true;
    }

    private IEnumerator ClientUpdateInterval(UnityNetworkConnection conn, int intervalMs)
    {
        // The loop ends on its next pass after OnDisconnect or a setup failure changes
        // CurrentState.
        while (CurrentState == State.Connected)
        {
            conn.RunThroughQueue();
            // The division uses a float because integer division would turn 100 ms into 0 seconds.
            yield return new WaitForSeconds(intervalMs / 1000f);
        }
        
        _logger.Debug("Client update interval exit loop");
    }
    
    public void UseDiscordAuth(DiscordAuthenticator authenticator)
    {
        _discordAuth = authenticator;
    }

    private TaskCompletionSource<UserInfo?> _loginFlowTCS = new();
    
    private async Task SetupClient(Uri uri, int intervalMs = 100)
    {
        string? token = null;
        try
        {
            // Only one connection attempt may run; a repeated Connect while connecting or
            // connected just logs and returns.
            if (CurrentState != State.Disconnected)
            {
                _logger.Warning("Tried to make another connection!?");
                return;
            }
            // New tasks per attempt, so results from an earlier connection cannot release this
            // one's waits.
            _loginFlowTCS = new TaskCompletionSource<UserInfo?>();
            _infoTCS = new TaskCompletionSource<ServerInfo>();
            
            CurrentState = State.Connecting;

            DiomedesPreloader.IsPresent();
            var client = new ClientWebSocket();
            
            try
            {
                await client.ConnectAsync(uri, CancellationToken.None);
            }
            catch (Exception e)
            {
                _logger.Error("An exception occured while doing client.ConnectAsync: {Exception}", e);
                CurrentState = State.Disconnected;
                // Completing the flow with null lets WaitForNetwork finish even when the socket
                // never opened.
                _loginFlowTCS.SetResult(null);
                return;
            }

            INetworkTransport transport = new AthenaWebSocketTransport(client);
            // Packet types found in the shared packet assembly give readable names to IDs that
            // Router does not handle.
            _conn = new UnityNetworkConnection(transport)
            {
                UnknownPacketLogger = new DiomedesUnknownPacketLogger(_logger, typeof(LoginDiscordPacket).Assembly)
            };
#pragma warning disable CS4014
            // Started without awaiting, so SetupClient carries on while the connection runs.
            _conn.RunAsync().ConfigureAwait(false);
#pragma warning restore CS4014
            
            _conn.OnDisconnect += () =>
            {
                // Setting Disconnected also stops the ClientUpdateInterval coroutine and allows a
                // later Connect.
                CurrentState = State.Disconnected;

                // the transport tells this on its own thread, the tip is shown on the main thread.
                DiomedesPlugin.DefaultSyncContext.Post(_ =>
                {
                    if (HUDManager.Instance)
                        HUDManager.Instance.DisplayTip(new HUDDisplayTip("Disconnected!",
                            "You've been disconnected from the Diomedes server!", HUDDisplayTip.AlertType.Warning));
                }, null);
            };
            _conn.OnException += ex => _logger.Error("Exception in a PacketHandler: {Exception}", ex);
            // Removing before adding keeps repeated connections from stacking several quit
            // handlers.
            Application.quitting -= DisposeOnQuit;
            Application.quitting += DisposeOnQuit;

            _logger.Information("Connected!");

            // Must be Connected before the coroutine starts, or its loop would exit on the first
            // check.
            CurrentState = State.Connected;
            
#pragma warning disable CS4014
            // Registered before waiting, so the server info packet has a handler when it arrives.
            _conn.Register(Router);
#pragma warning restore CS4014
            // this runs off the main thread (see Connect), coroutines can only be started on it.
            DiomedesPlugin.DefaultSyncContext.Post(_ => GameNetworkManager.Instance.StartCoroutine(ClientUpdateInterval(_conn, intervalMs)), null);

            _logger.Information("Waiting for server info bwaaa");
            await _infoTCS.Task; // wait untill we get the server data.
            
            // A Steam ID of 0 is sent when Steam is disabled.
            var steamID = GameNetworkManager.Instance.disableSteam ? 0 : SteamClient.SteamId;
            UserInfo? authenticatedUser = null;
            
            // A missing AuthStorage counts as no saved token.
            if (AuthStorage?.TryGetSessionToken(out token) ?? false)
            {
                _logger.Information("Trying saved Diomedes session login.");
                var sessionPacket = new LoginSessionPacket
                {
                    SessionToken = token,
                    SteamID = steamID,
                    GameVersion = GameNetworkManager.Instance.gameVersionNum,
                };
                // A null result here means the token was rejected (OnLoginFailPacket has already
                // cleared it) or the login failed outright.
                authenticatedUser = await SendLoginPacketAndWait(sessionPacket);
            }

            if (authenticatedUser == null)
            {
                _logger.Information("Saved session unavailable or expired. using normal login.");
                AthenaPacket loginPacket;
                if (ShouldUseDiscordLogin())
                {
                    // CheckAuth opens the local listener and the browser. If Discord refuses, the
                    // awaited task faults and the exception lands in the outer catch, which ends
                    // the flow.
                    _discordAuth.CheckAuth(ServerInfo.DiscordClientID);
                    var discordAuthCode = await _discordAuth.AwaitAuthCode();
                    loginPacket = new LoginDiscordPacket
                    {
                        AuthCode = discordAuthCode,
                        SteamID = steamID,
                        GameVersion = GameNetworkManager.Instance.gameVersionNum
                    };
                }
                else
                {
                    loginPacket = new LoginGuestPacket
                    {
                        PreferredUsername = GameNetworkManager.Instance.disableSteam
                            ? String.Empty
                            : GameNetworkManager.Instance.username,
                        SteamID = steamID,
                        GameVersion = GameNetworkManager.Instance.gameVersionNum
                    };
                }

                // An unsupported game version only logs a warning; the login still goes ahead.
                if (GameNetworkManager.Instance.gameVersionNum > DiomedesHelpers.LATEST_LC_VERSION)
                    _logger.Warning("Current LethalCompany version: v{lcVersion}. This version of diomedes supports up to v{latestlcVersion}, expect issues",
                        GameNetworkManager.Instance.gameVersionNum, DiomedesHelpers.LATEST_LC_VERSION);
                
                authenticatedUser = await SendLoginPacketAndWait(loginPacket);
            }

            if (authenticatedUser == null)
            {
                _logger.Error("Login failed.");
                _loginFlowTCS.TrySetResult(null);
                return;
            }

            LocalUser = authenticatedUser;
            _logger.Information("Logged in! {username} ({uuid})", LocalUser.Username, LocalUser.UUID);

            // Subscribers to OnClientConnect run before the flow completes, so they finish before
            // WaitForNetwork releases.
            OnClientConnect(_conn);

            _loginFlowTCS.TrySetResult(LocalUser);
        }
        catch (Exception e)
        {
            _logger.Error(e, "An exception happened while trying to setup the client.");
            // Disposal is not awaited; _conn is still null when the failure happened before it was
            // created.
            _conn?.DisposeAsync();
            CurrentState = State.Disconnected;
            _loginFlowTCS.TrySetResult(null);
        }
    }

    private void DisposeOnQuit()
    {
        _conn.DisposeAsync();
    }

    private PacketRegister? _router = null;
    /// <summary>
    /// Built once and cached, so later connections register the same table. Each entry reads the
    /// packet from the reader and calls its handler synchronously, returning an already completed
    /// task.
    /// </summary>
    private PacketRegister Router
    {
        get
        {
            if (_router != null)
                return _router;
            
            return _router = new PacketRegister()
                .RegisterPacket(LoginSuccessPacket.ID, (reader, conn) =>
                {
                    var packet = LoginSuccessPacket.AthenaReadFrom(reader);
                    OnLoginSuccess(packet);
                    
                    return Task.CompletedTask;
                })
                .RegisterPacket(ApplyRestrictionsPacket.ID, (reader, conn) =>
                {
                    var packet = ApplyRestrictionsPacket.AthenaReadFrom(reader);
                    OnApplyRestrictionsPacket(packet);
                    
                    return Task.CompletedTask;
                })
                .RegisterPacket(LoginFailPacket.ID, (reader, conn) =>
                {
                    var packet = LoginFailPacket.AthenaReadFrom(reader);
                    OnLoginFailPacket(packet);
                    
                    return Task.CompletedTask;
                })
                .RegisterPacket(Diomedes.Shared.JoinGameLobbyPacket.ID, (reader, conn) =>
                {
                    var packet = Diomedes.Shared.JoinGameLobbyPacket.AthenaReadFrom(reader);
                    OnJoinGameLobbyPacket(packet);
                    
                    return Task.CompletedTask;
                })
                .RegisterPacket(Diomedes.Shared.Packets.ServerInfoPacket.ID, (reader, conn) =>
                {
                    var packet = Diomedes.Shared.Packets.ServerInfoPacket.AthenaReadFrom(reader);
                    OnServerInfoPacket(packet);
                    
                    return Task.CompletedTask;
                })
                .RegisterPacket(MatchJoinSuccessPacket.ID, (reader, conn) =>
                {
                    var packet = MatchJoinSuccessPacket.AthenaReadFrom(reader);
                    JoinMatch(packet);
                    
                    return Task.CompletedTask;
                })
                .RegisterPacket(Diomedes.Shared.Packets.MatchJoinFailPacket.ID, (reader, conn) =>
                {
                    var packet = Diomedes.Shared.Packets.MatchJoinFailPacket.AthenaReadFrom(reader);
                    OnMatchJoinFailPacket(packet);
                    
                    return Task.CompletedTask;
                })
                .RegisterPacket(ForceMatchLeavePacket.ID, (reader, conn) =>
                {
                    var packet = ForceMatchLeavePacket.AthenaReadFrom(reader);
                    ForceMatchLeave(packet);
                    
                    return Task.CompletedTask;
                })
                .RegisterPacket(CompetitiveModListPacket.ID, (reader, conn) =>
                {
                    var packet = CompetitiveModListPacket.AthenaReadFrom(reader);
                    OnCompetitiveModsListPacket(packet);
                    
                    return Task.CompletedTask;
                });
        }
    }

    public enum State
    {
        Disconnected,
        Connecting,
        Connected,
    }
}

/// <summary>
/// Turns packet IDs the router does not handle into readable warnings.
/// </summary>
internal class DiomedesUnknownPacketLogger : IUnknownPacketLogger
{
    private readonly ILogger _logger;
    private readonly Dictionary<PacketID, string> _packetNames;

    public DiomedesUnknownPacketLogger(ILogger logger, Assembly packetAssembly)
    {
        _logger = logger;
        // The name table covers every AthenaPacket subclass in the given assembly, keyed by the
        // value of its static ID field. ToDictionary throws if two such types share an ID.
        _packetNames = packetAssembly.GetTypes()
            .Where(it => it.IsSubclassOf(typeof(AthenaPacket)))
            .ToDictionary(it => (PacketID) it.GetField("ID").GetValue(null), it => it.Name);
    }

    public void Log(PacketID ID)
    {
        if (_packetNames.TryGetValue(ID, out var type))
        {
            _logger.Warning("Server sent unknown packet {PacketTypeName}", type);
            return;
        }
        // IDs with no matching type are logged by their raw value.
        _logger.Warning("Server sent unknown packet id: {ID}", ID.ID);
    }
}
