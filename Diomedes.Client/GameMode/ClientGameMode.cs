/*
 * Client-side base for a match game mode, holding the Main, Company and Chat settings objects,
 * overridable round hooks with vanilla defaults, and the handlers for server packets. A settings
 * change in the UI runs a SetAndRefresh callback, which mutates the settings object and sends it
 * serialized to the server. An incoming NewGameSettingsPacket goes the other way: reflection finds
 * the property whose GameSettingsRef type matches, deserializes a replacement into it, posts a
 * chat notice and raises OnNewSettings. Start-day and countdown packets reach their handlers
 * through a lazily built router that is registered on the connection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Athena;
using Dawn;
using Dawn.Utils;
using Diomedes.API;
using Diomedes.Client.Match;
using Diomedes.Client.UI.Settings;
using Diomedes.Shared;
using Diomedes.Shared.Data.Chat;
using Diomedes.Shared.GameMode;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.Util.Extensions;
using Serilog;
using Serilog.Core.Enrichers;
using UnityEngine;
using ILogger = Serilog.ILogger;

namespace Diomedes.Client.GameMode;

public abstract class ClientGameMode : IPacketHandler, IGameMode
{
    public readonly ClientMatch Match;
    /// <summary>
    /// Null until Router is first read, then reused so register and unregister act on the same
    /// instance.
    /// </summary>
    private PacketRegister _router;
    public abstract string Name { get; }
    public ILogger Logger { get; private set; }
    /// <summary>
    /// These hooks default to doing nothing or to vanilla behaviour, so a subclass overrides only
    /// what it changes.
    /// </summary>
    public virtual void OnPostQuota() {}
    public virtual void OnQuotaPassed() {}
    public virtual void OnGameStart() {}
    public virtual void OnInitDay(int quota, int day) {}
    public virtual Dawn.Utils.HUDDisplayTip GetIntroTip() { return null; }
    public virtual bool AllowManualEject() { return true; }
    public virtual bool AreMoonsFree() { return true; }
    public virtual void OnDayStart() {}
    public virtual QuotaRequirement DetermineQuota(int quota) { return QuotaRequirement.KeepVanilla(); }

    /// <summary>
    /// Reads MainSettings at call time, so a newly received settings object takes effect; with
    /// overtime disabled, 30 becomes 0.
    /// </summary>
    public virtual int TransformOvertime(int overtime)
    { if (MainSettings.AllowOvertime) return overtime; else return 0; }
    public virtual void RegisterNetworkHandlers(INetworkConnection conn) => conn.Register(Router);
    public virtual void UnregisterNetworkHandlers(INetworkConnection conn) => conn.Unregister(Router);
    

    /// <summary>
    /// NewGameSettingsPacket matches this attribute's type against the packet type, so the property
    /// type must expose a static AthenaReadFrom(BinaryReader).
    /// </summary>
    [GameSettingsRefAttribute(GameSettingsType.Main)]
    public MainGameSettings MainSettings { get; set; } = new MainGameSettings();
    
    [GameSettingsRefAttribute(GameSettingsType.Company)]
    public CompanyGameSettings CompanySettings { get; set; } = new CompanyGameSettings();

    [GameSettingsRefAttribute(GameSettingsType.Chat)]
    public ChatGameSettings ChatSettings { get; set; } = new ChatGameSettings();
    
    /// <summary>
    /// Starts with an empty delegate so Invoke works with no subscribers.
    /// </summary>
    public event Action OnNewSettings = () => { return; };

    protected ClientGameMode(ClientMatch match) {
        Match = match;
        // Name is abstract and read here in the base constructor, so a subclass's Name must not
        // rely on fields its own constructor sets.
        Logger = DiomedesPlugin.SetupLogging([match, new PropertyEnricher("GameMode", Name)]);
    }

    #region RPCS

    [AthenaPacketHandler]
    private void OnStartDay(StartDayPacket packet) {
        Logger.Debug("Server sent StartDay packet!");
        // Plays the lever pull animation before actually starting the game.
        Dawn.Internal.StartMatchLeverRefs.Instance.PullLeverAnim(true);
        Dawn.Internal.StartMatchLeverRefs.Instance.StartGame();
    }

    [AthenaPacketHandler]
    private void OnSetupCountdown(SetupCountdownPacket packet) {
        HUDManager.Instance.DisplayTip(new Dawn.Utils.HUDDisplayTip("Starting soon...", $"Starting in {packet.Seconds} seconds"));
    }

    #endregion
    /// <summary>
    /// Credits are set to neededAmount rather than added, while scrap collected and quota fulfilled
    /// are increased by it; with 500, credits become 500 whatever they were. Items are despawned
    /// only after the earnings display has used them.
    /// </summary>
    protected static void ModifiedSellAndDisplayItemProfits(GrabbableObject[] soldGrabbableObjects, int neededAmount) {
        Dawn.Internal.TerminalRefs.Instance.groupCredits = neededAmount;
        Dawn.Internal.StartOfRoundRefs.Instance.gameStats.scrapValueCollected += neededAmount;
        Dawn.Internal.TimeOfDayRefs.Instance.quotaFulfilled += neededAmount;
        HUDManager.Instance.DisplayCreditsEarning(neededAmount, soldGrabbableObjects, neededAmount);
        Dawn.Internal.TimeOfDayRefs.Instance.UpdateProfitQuotaCurrentTime();
        soldGrabbableObjects.SafelyDespawn();
    }

    /// <summary>
    /// Despawns scrap in the scene. Non-scrap items are skipped, scrap without Dawn info is logged
    /// and kept, and tagged scrap is kept when ExcludeCertainWeapons is set.
    /// </summary>
    protected static void DestroyItems(ScrapClearSettings ScrapClearSettings, ILogger Logger) {
        foreach (var grabbable in UnityEngine.Object.FindObjectsOfType<GrabbableObject>()) {
            if (!grabbable.itemProperties.isScrap) continue;
            var info = grabbable.itemProperties.GetDawnInfo();
            if (info == null) {
                Logger.Warning("Couldn't find item info for scrap {scrap}", grabbable.itemProperties.itemName);
                continue;
            }
            if (ScrapClearSettings.ExcludeCertainWeapons && info.HasTag(DiomedesTags.ScrapRemoveExcludeable))
                continue;

            grabbable.SafelyDespawn();
        }
    }
    
    /// <summary>
    /// GetType() includes subclass properties. The first property whose attribute type matches is
    /// replaced and the loop stops; if none matches, settings stays null and the error branch runs.
    /// </summary>
    public void NewGameSettingsPacket(NewGameSettingsPacket packet) {
        var type = packet.Type;
        Logger.Debug("Recieved new game settings! Trying to update: {settingsType}", type);
        IGameSettings settings = null;
        foreach (var property in GetType().GetProperties()) {
            var att = property.GetCustomAttribute<GameSettingsRefAttribute>();
            if (att == null) continue;
            if (att.SettingsType != type) continue;
            using var stream = new MemoryStream(packet.Data);
            using var reader = new BinaryReader(stream);
            // AthenaReadFrom is invoked as a static method, hence the null target.
            settings = (IGameSettings)property.PropertyType.GetMethod("AthenaReadFrom").Invoke(null, new object[] { reader });
            property.SetValue(this, settings);
            break;
        }

        // A successful update is announced globally in match chat, with the settings' Description,
        // before subscribers are notified.
        if (settings != null) {
            Logger.Debug("New {settingsType} settings! {@settings}", type, settings);
            Match.MatchChat.Add(new ChatMessage {
                Target = ChatTarget.Global,
                Message = $"New {type} settings!\n{settings.Description()}"
            });
            OnNewSettings.Invoke();
        } else {
            Logger.Error("Failed to update {settingsType} settings", type);
        }
    }

    /// <summary>
    /// Coroutine that waits for travel to the new level to finish before starting the game.
    /// </summary>
    private System.Collections.IEnumerator StartGameAfterRoute() {
        yield return new WaitUntil(() => !StartOfRound.Instance.travellingToNewLevel);
        Dawn.Internal.StartMatchLeverRefs.Instance.StartGame();
    }

    /// <summary>
    /// Returns a UI callback that applies the setter to the captured settings object, then sends
    /// that whole object to the server.
    /// </summary>
    protected Action<TValue> SetAndRefresh<TSettings, TValue>(TSettings settings, Action<TSettings, TValue> setter)
        where TSettings : class, IGameSettings =>
        value => {
            setter(settings, value);
            RefreshGameSettings(settings);
        };

    /// <summary>
    /// The packet carries the settings' own type so the receiver can pick the matching property,
    /// and the full serialized object.
    /// </summary>
    private void RefreshGameSettings(IGameSettings settings) {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        settings.AthenaWriteTo(writer);
        DiomedesPlugin.NetworkManager.SendPacket(new NewGameSettingsPacket {
            Type = settings.SettingsType,
            Data = stream.ToArray()
        });
    }

    public virtual void InitSettings(UI_MatchSettings settings) {

        #region MainSettings
        
        settings.CreateNewSetting("Main Settings", StringInputMatchSetting.Create("Match Name:", string.Empty),
            value => {
                // An empty name sends no rename.
                if (String.IsNullOrEmpty(value)) return;
                DiomedesPlugin.NetworkManager.SendPacket(new RenameMatchPacket {NewName = value});
            });
        settings.CreateNewSetting("Main Settings", IntInputMatchSetting.Create("Starting Credits:", MainSettings.StartingCredits, new Dawn.Utils.BoundedRange(0,int.MaxValue)),
            SetAndRefresh<MainGameSettings, int>(MainSettings, (mainSettings, value) => mainSettings.StartingCredits = value));
        
        settings.CreateNewSetting("Main Settings", ToggleMatchSetting.Create("Allow Overtime?", MainSettings.AllowOvertime), 
            SetAndRefresh<MainGameSettings, bool>(MainSettings, (mainSettings, value) => mainSettings.AllowOvertime = value));
        // The seed is not kept in MainSettings; each value is sent straight to the server, and the
        // label gives 0 as random.
        settings.CreateNewSetting("Main Settings", IntInputMatchSetting.Create("Master Seed:\n(0 for random)", 0, new Dawn.Utils.BoundedRange(0,int.MaxValue)),
            value => DiomedesPlugin.NetworkManager.SendPacket(new UpdateSeedPacket {NewSeed = value}));
        settings.CreateNewSetting("Main Settings", ToggleMatchSetting.Create("Allow Vanilla Logging?", MainSettings.AllowVanillaLogging), 
            SetAndRefresh<MainGameSettings, bool>(MainSettings, (mainSettings, value) => mainSettings.AllowVanillaLogging = value));

        #endregion
        #region ChatSettings

        settings.CreateNewSetting("Chat Settings", ToggleMatchSetting.Create("Global Chat?", ChatSettings.GlobalChat),
            SetAndRefresh<ChatGameSettings, bool>(ChatSettings, (chatSettings, value) => chatSettings.GlobalChat = value));

        #endregion
        #region CompanyMonsterSettings

        // Each toggle sets or clears one CompanyFlags bit, leaving the other flags as they were.
        settings.CreateNewSetting("Company Settings", ToggleMatchSetting.Create("Can Company Monster Attack?", CompanySettings.Flags.HasFlag(CompanyFlags.CanAttack)),
            SetAndRefresh<CompanyGameSettings, bool>(CompanySettings, (companySettings, value) => companySettings.Flags = companySettings.Flags.SetFlag(CompanyFlags.CanAttack, value)));
        
        settings.CreateNewSetting("Company Settings", ToggleMatchSetting.Create("Company Always Max Buy Rate?", CompanySettings.Flags.HasFlag(CompanyFlags.AlwaysMaxBuyRate)),
            SetAndRefresh<CompanyGameSettings, bool>(CompanySettings, (companySettings, value) => companySettings.Flags = companySettings.Flags.SetFlag(CompanyFlags.AlwaysMaxBuyRate, value)));
        #endregion
    }

    /// <summary>
    /// Built once on first access; each handler deserializes its packet, runs the handler
    /// synchronously and returns a completed task.
    /// </summary>
    private PacketRegister Router {
        get {
            if (_router != null) return _router;
            _router = new PacketRegister()
                .RegisterPacket(StartDayPacket.ID, (reader, _) => {
                    var packet = StartDayPacket.AthenaReadFrom(reader);
                    OnStartDay(packet);
                    return Task.CompletedTask;
                })
                .RegisterPacket(SetupCountdownPacket.ID, (reader, _) => {
                    var packet = SetupCountdownPacket.AthenaReadFrom(reader);
                    OnSetupCountdown(packet);
                    return Task.CompletedTask;
                })
                ;
            return _router;
        }
    }
}
