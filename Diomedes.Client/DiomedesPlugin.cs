/*
 * BepInEx entry point that, on Awake, builds the client's shared services in a fixed order:
 * logger, network manager, save manager, game patches, moon purchase overrides, API and asset
 * bundles. Other code reaches these through its static properties. The SetupLogging overloads hand
 * out context loggers once the root logger exists. Each joined match is watched so that on
 * reaching PreMatch the client leaves any running game and, if captain, activates the match save
 * and starts hosting. Leaving a match prunes old saves.
 */
using BepInEx;
using BepInEx.Configuration;

using Dawn;
using Dawn.Utils;
using Diomedes.Client.Networking;
using Diomedes.Client.Networking.Discord;
using Diomedes.Client.GameMode.Bingo;
using Diomedes.Client.Match;
using Diomedes.Client.Providers;
using Diomedes.Client.Patch;
using Diomedes.Client.Saves;

using MonoMod.Cil;
using MonoMod.RuntimeDetour;

using Serilog;
using Serilog.Events;
using Serilog.Exceptions;
using Serilog.Formatting.Json;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

using UnityEngine;

namespace Diomedes.Client;

[BepInPlugin("me.valmetia.diomedes", "Diomedes.Client", PluginInfo.PluginVersion)]
[BepInDependency("com.github.teamxiaolan.dawnlib", BepInDependency.DependencyFlags.HardDependency)]
public partial class DiomedesPlugin : BaseUnityPlugin
{
	/// <summary>
	/// Root Serilog logger, assigned once by the instance SetupLogging during Awake; it is null
	/// before then, which the static SetupLogging overloads check for.
	/// </summary>
	private static Serilog.Core.Logger _seriLogger;
    internal static ILogger Logger => _seriLogger;
    /// <summary>
    /// These three stay null until Awake's setup methods assign them, despite the null-forgiving
    /// initializers.
    /// </summary>
    internal static DiomedesNetworkManager NetworkManager { get; private set; } = null!;
    internal static DiomedesSaveManager SaveManager { get; private set; } = null!;
    internal static PersistentDataContainer DiomedesDataContainer { get; private set; } = null!;

    /// <summary>
    /// Assigned in SetupAssets, which runs near the end of Awake, so code reading them earlier sees
    /// null.
    /// </summary>
    internal static DiomedesAssets? Assets { get; private set; } = null!;
    internal static DiomedesBingoAssets? BingoAssets { get; private set; } = null!;

    internal static readonly List<ILHook> ILHooks = [];
    internal static readonly List<Hook> Hooks = [];
    /// <summary>
    /// Set first in Awake to the Diomedes folder under the BepInEx root; SetupLogging writes its
    /// log files there, so this must be set before it runs.
    /// </summary>
    internal static string RootInstancePath = string.Empty;
    /// <summary>
    /// Folder holding the plugin assembly; SetupBalanceAdjustments loads tag files from its
    /// data/tags subfolder.
    /// </summary>
    internal static readonly string ModInstallFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;

    /// <summary>
    /// Captured when the class's static fields are initialized, so it is whatever context is
    /// current on the thread that first touches the class.
    /// </summary>
    internal static readonly SynchronizationContext DefaultSyncContext = SynchronizationContext.Current!;
    /// <summary>
    /// Reads through NetworkManager, so it can only be used after SetupNetworkManager has run.
    /// </summary>
    internal static ClientMatch? CurrentMatch => NetworkManager.CurrentMatch;

    internal static string ConductorAddress { get; private set; } = null!;

    /// <summary>
    /// Order matters: RootInstancePath must exist before logging opens its files, Logger must exist
    /// before every later step logs, and NetworkManager must exist before SetupSaveManager
    /// subscribes to its OnLeaveMatch.
    /// </summary>
    private void Awake()
    {
        RootInstancePath = Path.Combine(Paths.BepInExRootPath, "Diomedes");
        SetupLogging();
        ConsoleLogListenerPatch.Init();
        SetupNetworkManager();
        SetupSaveManager();
        SetupPatches();
        SetupBalanceAdjustments();
        SetupAPI();
        SetupAssets();
        BingoHandler.Setup();
    }

    /// <summary>
    /// The attribute tells the compiler that CurrentMatch is non-null after a true result.
    /// </summary>
    [MemberNotNullWhen(true, nameof(CurrentMatch))]
    public static bool IsInMatch() {
        return CurrentMatch != null;
    }

    /// <summary>
    /// Mirror of IsInMatch: after a false result CurrentMatch is known to be non-null.
    /// </summary>
    [MemberNotNullWhen(false, nameof(CurrentMatch))]
    public static bool IsNotInMatch() {
        return !IsInMatch();
    }

    void SetupAPI()
    {
        API.DiomedesClientAPI.Init();
    }

    void SetupLogging()
    {
        // Read once at startup, so changing the setting takes effect on the next launch.
        var dump_json_logs = Config.Bind("Internal Debugging", "DumpJsonLogs", false, "Dumps some logs as json files for easier parsing, should not be enabled by default.").Value;
        
        // Every event reaches the BepInEx console and a daily rolling full.log that keeps seven
        // files; only Error and above also go to exceptions.log.json.
        var seriLoggerConfig = new LoggerConfiguration()
            .Enrich.WithExceptionDetails()
            .WriteTo.BepInExLogger("me.valmetia.diomedes", outputTemplate: "[{Timestamp:HH:mm:ss}] [{SourceName}/{Level:u3}] {Message:lj}{NewLine}{Exception}")
            .WriteTo.File(RootInstancePath + "/full.log", outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", rollingInterval: RollingInterval.Day, retainedFileCountLimit: 7)
            .WriteTo.File(new JsonFormatter(), RootInstancePath + "/exceptions.log.json", restrictedToMinimumLevel: LogEventLevel.Error);
        // The extra unfiltered JSON sink must be added before CreateLogger, since the built
        // logger's sinks are fixed.
        if (dump_json_logs) {
            seriLoggerConfig.WriteTo.File(new JsonFormatter(), RootInstancePath + "/full.log.json");
        }
        _seriLogger = seriLoggerConfig.CreateLogger();
        Logger.Information("Diomedes version: {version}", PluginInfo.PluginVersion);
    }

    /// <summary>
    /// Returns a logger tagged with T as its source context. Before the root logger exists it
    /// returns null in the Unity editor and throws everywhere else, so callers outside the editor
    /// must run after Awake's logging setup and callers inside it must handle null.
    /// </summary>
    internal static ILogger? SetupLogging<T>()
    {
        if (Logger == null)
        {
            if (Application.isEditor)
            {
                // hate this, but the unit tests and running scenes in the editor without the BepInEx logger setup
                return null;
            }
            // if we for some reason setup a logger out of order, we throw an exception here.
            throw new InvalidOperationException("Logger has not been initialized.");
        }
        return Logger.ForContext<T>();
    }

    /// <summary>
    /// Same guard as the generic overload, but attaches the given enricher to every event instead
    /// of a source type.
    /// </summary>
    internal static ILogger? SetupLogging(Serilog.Core.ILogEventEnricher enricher)
    {
        if (Logger == null)
        {
            if (Application.isEditor)
            {
                // hate this, but the unit tests and running scenes in the editor without the BepInEx logger setup
                return null;
            }
            // if we for some reason setup a logger out of order, we throw an exception here.
            throw new InvalidOperationException("Logger has not been initialized.");
        }
        return Logger.ForContext(enricher);
    }

    /// <summary>
    /// Same guard again, attaching each enricher in the sequence.
    /// </summary>
    internal static ILogger? SetupLogging(IEnumerable<Serilog.Core.ILogEventEnricher> enrichers)
    {
        if (Logger == null)
        {
            if (Application.isEditor)
            {
                // hate this, but the unit tests and running scenes in the editor without the BepInEx logger setup
                return null;
            }
            // if we for some reason setup a logger out of order, we throw an exception here.
            throw new InvalidOperationException("Logger has not been initialized.");
        }
        return Logger.ForContext(enrichers);
    }

    /// <summary>
    /// The method is kept out of inlining and JIT optimization.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
    void SetupBalanceAdjustments()
    {
        Logger.Information("Registering listeners to do balance adjustments");
        // Runs when the moon registry freezes, so every registered moon is present. Each moon gets
        // the LunarConfig tag, and its purchase predicate and cost are replaced by Diomedes
        // wrappers that receive the previous predicate and cost.
        LethalContent.Moons.OnFreeze += () =>
        {
                foreach (var moonInfo in LethalContent.Moons.Values)
                {
                        moonInfo.Internal_AddTag(DawnLibTags.LunarConfig);

                        moonInfo.DawnPurchaseInfo.PurchasePredicate = new DiomedesMoonPurchasePredicate(moonInfo, moonInfo.DawnPurchaseInfo.PurchasePredicate);
                        moonInfo.DawnPurchaseInfo.Cost = new DiomedesFreeMoonProvider(moonInfo.DawnPurchaseInfo.Cost);
                        Logger.Debug("Replaced moon PurchasePredicate for {MoonKey}", moonInfo.Key);
                }
        };
        // Applies the tag files right away, while the moon changes above wait for the freeze.
        DawnLib.ApplyAllTagsInFolder(Path.Combine(ModInstallFolder, "data", "tags"));
    }

    void SetupPatches()
    {
        Logger.Information("Doing patches.");
        InitalizeGamePatch.Init();
        RoundManagerPatch.Init();
        TerminalPatch.Init();
        MenuManagerPatch.Init();
        TimeOfDayPatch.Init();
        StartOfRoundPatch.Init();
        StartMatchLeverPatch.Init();
        HUDManagerPatch.Init();
        DepositItemsDeskPatch.Init();
        GameNetworkManagerPatch.Init();
        UnityDebugPatch.Init();
        QuickMenuManagerPatch.Init();
        UsernamePatch.Init();

        PreInitScenePatch.Init();
    }

    void SetupAssets()
    {
        Assets = new DiomedesAssets("diomedes");
        BingoAssets = new DiomedesBingoAssets("diomedesbingo");
    }
    
    void SetupNetworkManager()
    {
        // Auth storage for the release profile is handed to the network manager through its
        // initializer.
        IAuthStorage authStorage = new AuthStorage("release");

        NetworkManager = new DiomedesNetworkManager()
        {
            AuthStorage = authStorage,
        };

        // Read once here; a changed address applies on the next launch.
        ConductorAddress = Config.Bind("Networking", "Conductor Address", "wss://conductor.matchhost.example/client", "The address of the Diomedes conductor server.").Value;

        var discordAuthentication = true;
        if (discordAuthentication) {
            NetworkManager.UseDiscordAuth(new DiscordAuthenticator());
        }

        // Each joined match gets its own state handler. On PreMatch, a game already in progress is
        // disconnected first; then only the captain makes the match save current and starts
        // hosting, with the save set before StartHost is called.
        NetworkManager.OnJoinMatch += (match) => {
            match.OnStateChanged += (state) => {
                // Connection is initialized here.
                if (state == Shared.Data.Match.MatchState.PreMatch)
                {
                    // Unity object truthiness: true only when an instance exists and hasn't been
                    // destroyed.
                    if (StartOfRound.Instance)
                    {
                        GameNetworkManager.Instance.Disconnect();
                    }

                    if (match.IsCaptain)
                    {
                        var saveFile = match.Save;
                        Logger.Information("Hosting lobby! SaveFileName = {SaveName}", saveFile.Name);
                        SaveManager.SetAsCurrentSave(saveFile);
                        GameNetworkManager.Instance.lobbyHostSettings = new("DiomedesLobby", false, string.Empty);
                        GameNetworkManager.Instance.StartHost();
                    }
                }
            };
        };
    }

    void SetupSaveManager()
    {
        // Defaults to 5 and is passed to the save manager as the number of match saves to keep.
        var maxSaves = this.Config.Bind("Save Handling", "Max Saves", 5, "Diomedes creates saves per match, this values indicates how many keep be held at once before old saves are cleared.").Value;
        // Kept as the config entry rather than its value so it can be written back to false below.
        var forceDeleteShouldOccur = Config.Bind("Save Handling", "Delete All Next Startup", false, "On the next startup Diomedes will delete all match save files, then set this value back to false");

        
        Logger.Information("Setting up SaveManager.");
        Logger.Information("{MaxSaves} Max number of Saves", maxSaves);
        DiomedesDataContainer = this.GetPersistentDataContainer();
        SaveManager = new DiomedesSaveManager(DiomedesDataContainer, maxSaves);
        
        // The flag is cleared before deleting, so the full wipe happens on this one startup only;
        // otherwise saves are pruned down to the limit.
        if (forceDeleteShouldOccur.Value)
        {
            forceDeleteShouldOccur.Value = false;
            SaveManager.DeleteAllSaves();
        } else
        {
            SaveManager.DoPrune();
        }
        // Prunes again whenever a match is left, so saves made during it count toward the limit.
        NetworkManager.OnLeaveMatch += () => {
            SaveManager.DoPrune();
        };
    }
}
