/*
 * Client side of the knockout game mode. It tracks the local crew's lives and the counts of alive
 * and completed crews, and keeps the quota data sent by the server, with every server packet
 * dispatched through the cached Router. On each leaderboard it compares the local crew's position
 * with the safe cutoff. A crew placed below the cutoff loses a life, and at zero lives it gets the
 * eliminated screen. When the server asks, it generates the next quota locally and sends it back.
 * The expected order is OnGameStart, which resets state, then a quota packet, which sets QuotaData
 * and initialises day 0; the events fire into a TimeOfDay hook that refreshes the quota display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Athena;
using Dawn;
using Dawn.Internal;
using Dawn.Utils;
using Diomedes.API;
using Diomedes.Client.API;
using Diomedes.Client.Match;
using Diomedes.Client.UI.Settings;
using Diomedes.Client.Util.Extensions;
using Diomedes.Shared;
using Diomedes.Shared.Data.User;
using Diomedes.Shared.GameMode;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.GameMode.Knockout;
using JetBrains.Annotations;
using Unity.Netcode;
using UnityEngine;
using tip = Dawn.Utils.HUDDisplayTip;

namespace Diomedes.Client.GameMode;

public class ClientKnockoutGame : ClientGameMode
{
    /// <summary>
    /// Both events start with a no-op delegate, so Invoke never meets a null delegate even with no
    /// subscribers.
    /// </summary>
    public event Action OnNewCrewsCompleted = () => { };

    public event Action<KnockoutLeaderboard> OnKnockoutLeaderboard = _ => { };

    [GameSettingsRef(GameSettingsType.Knockout)]
    public KnockoutGameSettings GameSettings { get; set; } = new();

    [GameSettingsRef(GameSettingsType.ScrapClear)]
    public ScrapClearSettings ScrapClearSettings { get; set; } = new();

    /// <summary>
    /// Created lazily on the first generate request and then reused, so later requests keep the
    /// seed and settings captured that first time.
    /// </summary>
    private IClientKnockoutGenerator _clientGenerator;

    public ClientKnockoutGame(ClientMatch match) : base(match)
    {
        // The hook is attached per instance here and detached in UnregisterNetworkHandlers.
        On.TimeOfDay.Awake += OnTimeOfDayAwake;
    }

    public override string Name => "Knockout";

    public int Lives { get; private set; }

    public int CompletedCrews { get; private set; }

    public int AliveCrews { get; private set; }

    public bool IsAlive()
    {
        // Zero or negative lives count as eliminated.
        return Lives >= 1;
    }

    public bool IsEliminated()
    {
        return !IsAlive();
    }

    #region Quota Logic
    public Diomedes.Shared.GameMode.Race.QuotaInfo QuotaData { get; set; }

    public override QuotaRequirement DetermineQuota(int quota)
    {
        // The quota argument is ignored; the day setup comes from QuotaData instead.
        return QuotaRequirement.Remove();
    }

    [AthenaPacketHandler]
    private void HandleKnockoutNewQuota(KnockoutNewQuotaPacket packet)
    {
        var quotaData = packet.Quota;
        Logger.Debug("Got quota info!");
        QuotaData = quotaData;

        // time to init the day
        OnInitDay(0, 0);
    }

    [AthenaPacketHandler]
    private void
        RecvKnockoutLeaderboardPacket(
            KnockoutLeaderboardPacket packet)
    {
        Logger.Debug("Received leaderboard packet!!");
        var leaderboard = packet.Leaderboard;
        var safePlacement = packet.SafePlacement;

        // SafePlacement is 1-based: with SafePlacement 3 this reads Placements[2], whose scrap
        // becomes the cutoff all differences are measured from. A value of 0 or one past the array
        // length throws.
        var safeScrapAmount = leaderboard.Placements[safePlacement - 1].ScrapSold;

        AliveCrews = leaderboard.RemainingCrews;

        Logger.Information(
            "SafePlacement = {safePlacement}, safeScrapAmount = {safeScrapAmount}, aliveCrews = {aliveCrews}",
            safePlacement,
            safeScrapAmount,
            AliveCrews
        );

        Logger.Information("Entire leaderboard:");
        foreach (var (index, placement) in leaderboard.Placements.WithIndex())
        {
            var crew = Match.Crews[placement.CrewID];

            Logger.Information(
                "{placement}. {formattedCrewName}: {scrapSold} ({difference})",
                (index + 1).ToOrdinal(),
                crew.Name + (Match.LocalUserCrew == crew ? " (You!)" : ""),
                placement.ScrapSold,
                DiomedesHelpers.ToFormattedDifference(safeScrapAmount, placement.ScrapSold)
            );
        }

        // Raised before the elimination check, so eliminated clients still get the leaderboard and
        // the display refresh.
        OnKnockoutLeaderboard.Invoke(leaderboard);

        // An eliminated crew loses no further lives and gets no tips.
        if (IsEliminated())
        {
            return;
        }

        var localCrew = Match.LocalUserCrew;
        // First throws if the local crew has no entry in the placements.
        var localCrewPlacement = leaderboard.Placements.First(it => it.CrewID == localCrew.ID);

        var placementIndex = Array.IndexOf(leaderboard.Placements, localCrewPlacement);

        // With SafePlacement 3, indices 0 to 2 are safe and index 3 (4th place) loses a life. The
        // decision uses array position only, so equal scrap totals are split by order.
        if (placementIndex > (safePlacement - 1)) // they are placed lower than the safe crew, so they lost a life!
        {
            Logger.Information("Lost a life!");
            Lives -= 1;

            // Refreshes the quota display right after the life count changes.
            TimeOfDay.Instance.UpdateProfitQuotaCurrentTime();

            // Only the server instance sends the tip, and its text is built from that instance's
            // own local crew placement.
            if (StartOfRound.Instance.IsServer)
            {
                NetworkSingleton<DawnNetworker>.Instance.BroadcastDisplayTipClientRpc(
                    new tip(
                        "Lost a life!",
                        (placementIndex + 1).ToOrdinal()
                        + " place\n"
                        + DiomedesHelpers.ToFormattedDifference(safeScrapAmount, localCrewPlacement.ScrapSold)
                        + " from safe cutoff",
                        tip.AlertType.Warning
                    )
                );
            }

            // Checked after the decrement, so a crew with one life is shown the eliminated screen
            // on its first loss.
            if (Lives <= 0) // handle lose screen for eliminated crew
            {
                HUDManager.Instance.StartCoroutine(HandleFiredAnimator("Eliminated"));
            }
        }
        else
        {
            Logger.Information("Safe!");

            if (StartOfRound.Instance.IsServer)
            {
                NetworkSingleton<DawnNetworker>.Instance.BroadcastDisplayTipClientRpc(
                    new tip(
                        "Safe!",
                        (placementIndex + 1).ToOrdinal()
                        + " place\n"
                        + DiomedesHelpers.ToFormattedDifference(safeScrapAmount, localCrewPlacement.ScrapSold)
                        + " from safe cutoff",
                        tip.AlertType.Success
                    )
                );
            }
        }
    }

    /// <summary>
    /// Sets the end-of-run text, holds the gameOver animator flag for 5 seconds, then clears it. It
    /// serves both the eliminated and the victory screens.
    /// </summary>
    private IEnumerator HandleFiredAnimator(string text)
    {
        HUDManager.Instance.EndOfRunStatsText.text = text;
        HUDManager.Instance.playersFiredAnimator.SetBool("gameOver", true);
        yield return new WaitForSeconds(5f);
        HUDManager.Instance.playersFiredAnimator.SetBool("gameOver", false);
    }

    [AthenaPacketHandler]
    private void
        RecvKnockoutNewCrewsCompletedPacket(
            KnockoutNewCrewsCompletedPacket
                packet)
    {
        var newCpl = packet.Completed;
        var newAlive = packet.Alive;

        Logger.Debug("New crews completed: {previous} -> {next}", CompletedCrews, newCpl);
        Logger.Debug("New alive crews: {previous} -> {next}", AliveCrews, newAlive);

        // Both counters are replaced, not accumulated. The event then drives the TimeOfDay refresh
        // set up in OnTimeOfDayAwake.
        CompletedCrews = newCpl;
        AliveCrews = newAlive;

        OnNewCrewsCompleted.Invoke();
    }

    public override bool AllowManualEject()
    {
        // Knockout never allows a manual eject.
        return false;
    }

    [AthenaPacketHandler]
    private void HandleGameOverPacket(GameOverPacket packet)
    {
        // A game-over packet without knockout results is treated as an error and throws.
        var results = packet.KnockoutResults ?? throw new NullReferenceException("packet.KnockoutResults was null");

        // Only the winning crew gets a screen here; other crews see nothing from this handler.
        if (results.WinningCrew == Match.LocalUserCrew.ID)
        {
            HUDManager.Instance.StartCoroutine(HandleFiredAnimator("Victory! You were the last crew standing"));
        }
    }
    #endregion Quota Logic

    #region Day Logic
    public override void OnDayStart()
    {
        base.OnDayStart();

        // Auto-selling happens only when the setting is on and the current moon carries the
        // Company tag.
        if (!ScrapClearSettings.AutoSell)
        {
            return;
        }

        var currentDawnMoonInfo = StartOfRoundRefs.Instance.currentLevel.GetDawnInfo();

        if (!currentDawnMoonInfo.HasTag(Tags.Company))
        {
            return;
        }

        // Collects every GrabbableObject in the scene. Grab keeps the non-excluded ones, skips
        // items with the removable-exclusion tag, and totals their value into scrapValue.
        var items = GameObject.FindObjectsOfType<GrabbableObject>();
        var scrap = items.Grab(GrabbableObjectFilter.NonExcluded, out var scrapValue, DiomedesTags.ScrapRemoveExcludeable, Logger);
        ModifiedSellAndDisplayItemProfits(scrap.ToArray(), scrapValue);
        Logger.Debug("Total scrap values: {totalScrapValues}", scrapValue);
    }

    private static IEnumerator DelayTip(int delay, tip tip)
    {
        // The delay is in seconds; the tip appears after the wait.
        yield return new WaitForSeconds(delay);
        HUDManager.Instance.DisplayTip(tip);
    }

    public override void OnInitDay(int quota, int day)
    {
        // Until a quota packet arrives after OnGameStart, day setup is skipped.
        if (QuotaData == null)
        {
            Logger.Warning("QuotaData is currently null");
            return;
        }


        // Day is a 0-based index: with 3 days, only 0, 1 and 2 pass this check.
        if (QuotaData.Days.Length <= day)
        {
            Logger.Warning("QuotaData only goes up to {QuotaDaysLength}, requested day {Day}", QuotaData.Days.Length, day);
            return;
        }


        // Marks that day's entry as current; quota is used only in the log below.
        QuotaData.Days[day].SetAsCurrent();


        Logger.Debug(
            "Setting up Q{quota}D{day}. Moon is {@dayInfo}",
            quota,
            day,
            QuotaData.Days[day]
        );
    }
    #endregion

    #region Generation

    [AthenaPacketHandler]
    [UsedImplicitly]
    private async Task HandleGenerateDataRequestPacket(GenerateDataRequestPacket packet)
    {
        Logger.Debug("Server requested this client generate knockout quota.");

        // Generation does not begin until the moons registry is frozen.
        await RegistryExtensions.WaitForFreezeAsync(LethalContent.Moons);

        Logger.Debug("DawnLib moons registry is frozen");

        if (_clientGenerator == null)
        {
            // The seed and the IncludeDine, SafeQuotas and Lives values are read only here.
            // Changes made to them afterwards do not reach the existing generator.
            _clientGenerator = DiomedesClientAPI.currentKnockoutGenerator(
                new ClientKnockoutGenSettings(
                    packet.Seed,
                    GameSettings.IncludeDine,
                    GameSettings.SafeQuotas,
                    GameSettings.Lives, false, false
                )
            );
        }

        QuotaInfo quota;

        try
        {
            quota = await _clientGenerator.GenerateNext();

            // A quota must have exactly 3 days; any other count is thrown and handled by the catch
            // below.
            if (quota.Days.Count != 3)
            {
                throw new Exception(
                    $"Generator returned {quota.Days.Count}, quotas are currently limited to exactly 3 days"
                );
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged and reported in a warning tip, and the method returns without
            // sending. The server then gets no quota from this client for this request.
            Logger.Error("Exception while client was generating next knockout quota: {ex}", ex);

            NetworkSingleton<DawnNetworker>.Instance?.BroadcastDisplayTipClientRpc(
                new tip(
                    "Error!",
                    "An exception occured while trying to generate the next quota, check the log for more details",
                    tip.AlertType.Warning
                )
            );
            return;
        }

        // The generator result is converted to the shared DTO form before it is logged and sent.
        var quotaInfo = quota.ToSharedDTO();

        quotaInfo.DebugLog(Logger);

        DiomedesPlugin.NetworkManager.SendPacket(new KnockoutNewQuotaPacket { Quota = quotaInfo });
    }

    public override void InitSettings(UI_MatchSettings settings)
    {
        base.InitSettings(settings);

        // Each row writes its value into GameSettings through SetAndRefresh. Inputs are bounded:
        // Lives from 1 to 10, Safe Percentage from 0 to 1, Safe Quotas from 0 to 3.
        settings.CreateNewSetting("Knockout Settings", IntInputMatchSetting.Create("Lives", GameSettings.Lives, new BoundedRange(1, 10)), this.SetAndRefresh(GameSettings, (KnockoutGameSettings gameSettings, int value) => gameSettings.Lives = value));
        settings.CreateNewSetting("Knockout Settings", FloatInputMatchSetting.Create("Safe Percentage", GameSettings.SafePercentage, new BoundedRange(0, 1)), this.SetAndRefresh(GameSettings, (KnockoutGameSettings gameSettings, float value) => gameSettings.SafePercentage = value));
        // The dropdown's selected index is cast straight to the enum, so index i becomes the enum
        // value i.
        settings.CreateNewSetting("Knockout Settings", DropdownMatchSetting.Create("Odd Alive Stratergy", Enum.GetNames(typeof(KnockoutOddStratergy))), this.SetAndRefresh(GameSettings, (KnockoutGameSettings gameSettings, int value) => gameSettings.OddStratergy = (KnockoutOddStratergy)value));
        settings.CreateNewSetting("Knockout Settings", IntInputMatchSetting.Create("Safe Quotas", GameSettings.SafeQuotas, new BoundedRange(0, 3)), this.SetAndRefresh(GameSettings, (KnockoutGameSettings gameSettings, int value) => gameSettings.SafeQuotas = value));
        settings.CreateNewSetting("Knockout Settings", ToggleMatchSetting.Create("Generate Locally", GameSettings.GenerateLocally), this.SetAndRefresh(GameSettings, (KnockoutGameSettings gameSettings, bool value) => gameSettings.GenerateLocally = value));

        // Listed under ScrapClear, but the value is stored in the knockout GameSettings and passed
        // to the generator.
        settings.CreateNewSetting("ScrapClear Settings", ToggleMatchSetting.Create("Include Dine in Moon Pool", GameSettings.IncludeDine), this.SetAndRefresh(GameSettings, (KnockoutGameSettings gameSettings, bool value) => gameSettings.IncludeDine = value));
		settings.CreateNewSetting("ScrapClear Settings", ToggleMatchSetting.Create("Exclude Weapons from Scrap Clear", ScrapClearSettings.ExcludeCertainWeapons), this.SetAndRefresh(ScrapClearSettings, (ScrapClearSettings scrapClearSettings, bool value) => scrapClearSettings.ExcludeCertainWeapons = value));
		settings.CreateNewSetting("ScrapClear Settings", ToggleMatchSetting.Create("Auto Sell Items", ScrapClearSettings.AutoSell), this.SetAndRefresh(ScrapClearSettings, (ScrapClearSettings scrapClearSettings, bool value) => scrapClearSettings.AutoSell = value));
	}

    public override void OnPostQuota()
    {
        // After each quota, items are destroyed according to the scrap-clear settings.
        DestroyItems(ScrapClearSettings, Logger);
    }

    #endregion Generation

    #region coil

    public override void OnGameStart()
    {
        // Resets for a new match. Clearing QuotaData makes OnInitDay ignore calls until a fresh
        // quota packet arrives.
        AliveCrews = Match.AllValidCrews().Count();
        QuotaData = null;
        Lives = GameSettings.Lives;
    }

    private void OnTimeOfDayAwake(On.TimeOfDay.orig_Awake orig, TimeOfDay self)
    {
        // The original Awake runs first. After that, both events refresh this TimeOfDay's quota
        // display.
        orig.Invoke(self);

        OnNewCrewsCompleted += self.UpdateProfitQuotaCurrentTime;
        OnKnockoutLeaderboard += _ => self.UpdateProfitQuotaCurrentTime();
    }
    #endregion coil

    #region Network

    public override void RegisterNetworkHandlers(INetworkConnection conn)
    {
        base.RegisterNetworkHandlers(conn);

        // Registers the same cached Router instance that UnregisterNetworkHandlers removes.
        conn.Register(Router);
    }

    public override void UnregisterNetworkHandlers(INetworkConnection conn)
    {
        base.UnregisterNetworkHandlers(conn);

        conn.Unregister(Router);
        // Detaches the hook added in the constructor.
        On.TimeOfDay.Awake -= OnTimeOfDayAwake;
    }

    /// <summary>
    /// Built once and cached in router, so registering and unregistering use the same object. Each
    /// entry deserialises its packet with AthenaReadFrom and calls the matching handler. The
    /// synchronous handlers return a completed task.
    /// </summary>
    private PacketRegister Router =>
        router ??= new PacketRegister()
            .RegisterPacket(
                KnockoutNewQuotaPacket.ID,
                (reader, _) =>
                {
                    var packet = KnockoutNewQuotaPacket.AthenaReadFrom(reader);
                    HandleKnockoutNewQuota(packet);
                    return Task.CompletedTask;
                }
            )
            .RegisterPacket(
                KnockoutLeaderboardPacket.ID,
                (reader, _) =>
                {
                    var packet = KnockoutLeaderboardPacket.AthenaReadFrom(reader);
                    RecvKnockoutLeaderboardPacket(packet);
                    return Task.CompletedTask;
                }
            )
            .RegisterPacket(
                KnockoutNewCrewsCompletedPacket.ID,
                (reader, _) =>
                {
                    var packet = KnockoutNewCrewsCompletedPacket.AthenaReadFrom(reader);
                    RecvKnockoutNewCrewsCompletedPacket(packet);
                    return Task.CompletedTask;
                }
            )
            .RegisterPacket(
                GameOverPacket.ID,
                (reader, _) =>
                {
                    var packet = GameOverPacket.AthenaReadFrom(reader);
                    HandleGameOverPacket(packet);
                    return Task.CompletedTask;
                }
            )
            .RegisterPacket(
                GenerateDataRequestPacket.ID,
                (reader, _) =>
                {
                    var packet = GenerateDataRequestPacket.AthenaReadFrom(reader);
                    // Returns the real generation task instead of a completed one.
                    return HandleGenerateDataRequestPacket(packet);
                }
            );

    /// <summary>
    /// Backing field for Router; it stays null until first access.
    /// </summary>
    private PacketRegister router;
    #endregion Network
}
