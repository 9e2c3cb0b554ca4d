/*
 * Runs the client side of a race match: it holds the race and scrap-clear settings, reacts to day
 * and quota events, and dispatches incoming packets through a lazily built router. A
 * generate-request packet makes this client build race data after the moon registry freezes,
 * validate it, convert it to the shared form and send it back as a RaceGameDataPacket. A received
 * RaceGameDataPacket is stored in GameData and immediately sets up quota 0, day 0. Checkpoint and
 * game-over packets turn into chat lines, end-of-run text and a timed fired animation. On a
 * company moon, auto-sell picks enough scrap to meet the quota, taking non-weapon scrap first,
 * then special, then weapons.
 */
using Athena;
using Diomedes.Client.API;
using Diomedes.Client.UI.Settings;
using Diomedes.Client.Util.Extensions;
using Diomedes.Shared;
using Diomedes.Shared.GameMode;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.GameMode.Race;
using Diomedes.Shared.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dawn;
using Dawn.Internal;
using Dawn.Utils;
using UnityEngine;

namespace Diomedes.Client.GameMode
{
    public class ClientRaceGame : ClientGameMode
    {
        /// <summary>
        /// Starts as a default instance, so settings UI and generation read defaults before any
        /// other value is assigned.
        /// </summary>
        [GameSettingsRef(GameSettingsType.Race)] public RaceGameSettings GameSettings { get; set; }
        = new();

        [GameSettingsRef(GameSettingsType.ScrapClear)] public ScrapClearSettings ScrapClearSettings { get; set; }
        = new();

        public ClientRaceGame(Match.ClientMatch match) : base(match) { }
        public override string Name => "Race";

        /// <summary>
        /// Stays null until a RaceGameDataPacket arrives; TryGetDay reports no day while it is
        /// null.
        /// </summary>
        public RaceGameData? GameData { get; set; }
        /// <summary>
        /// Local wall-clock time taken in OnGameStart, not match-synchronized time.
        /// </summary>
        public DateTime Started { get; private set; }
        public override void OnGameStart()
        {
            Started = DateTime.Now;
        }

        /// <summary>
        /// Auto-sell only runs when AutoSell is on and the current level carries the company tag.
        /// Example with quota 300 and non-weapon values 100, 150, 80: remaining goes 200, 50, -30,
        /// so those three items are sold and nothing else is touched.
        /// </summary>
        public override void OnDayStart()
        {
            base.OnDayStart();
            if (!ScrapClearSettings.AutoSell)
            {
                return;
            }
            var currentMoon = StartOfRoundRefs.Instance.currentLevel.GetDawnInfo();
            if (!currentMoon.HasTag(Tags.Company))
            {
                return;
            }
            // Grabbing with all three filters gives the combined total used for the enough-scrap
            // check; the three later grabs split that same set into weapon, non-weapon and special
            // groups.
            var items = UnityEngine.Object.FindObjectsOfType<GrabbableObject>();
            var scrap = items.Grab(GrabbableObjectFilter.NonExcluded | GrabbableObjectFilter.Excluded | GrabbableObjectFilter.Special, out var totalScrapValue,
                DiomedesTags.ScrapRemoveExcludeable, Logger);
            var weaponScrap = scrap.Grab(GrabbableObjectFilter.Excluded, out var weaponScrapSum,
                DiomedesTags.ScrapRemoveExcludeable, Logger);
            var nonWeaponScrap = scrap.Grab(GrabbableObjectFilter.NonExcluded, out var nonWeaponScrapSum,
                DiomedesTags.ScrapRemoveExcludeable, Logger);
            // Special scrap is grabbed without an exclude tag, unlike the other groups.
            var specialScrap = scrap.Grab(GrabbableObjectFilter.Special, out var specialScrapSum, ExcludeTag: null, logger: Logger);
            Logger.Debug("Total scrap values: {totalScrapValues}", totalScrapValue);
            Logger.Debug("Scrap Values for each filter: {weaponScraps}, {nonWeaponScraps}, {specialScraps}", weaponScrapSum, nonWeaponScrapSum, specialScrapSum);
            int quota = TimeOfDayRefs.Instance.profitQuota;
            // If everything together is below the quota, nothing is sold and only a warning tip is
            // shown.
            if (totalScrapValue < quota)
            {
                HUDManager.Instance.DisplayTip(
                    new HUDDisplayTip("Auto Sell", "Did not detect enough scrap to sell", HUDDisplayTip.AlertType.Warning));
                return;
            }
            // Collects items in selling order; every sell call receives the full profitQuota, not
            // the remaining amount held in quota.
            var sellLater = new List<GrabbableObject>();
            foreach (var item in nonWeaponScrap)
            {
                quota -= item.scrapValue;
                sellLater.Add(item);
                if (quota <= 0)
                {
                    ModifiedSellAndDisplayItemProfits(sellLater.ToArray(),
                        TimeOfDayRefs.Instance.profitQuota);
                    return;
                }
            }
            // Specials are only used here if their whole sum covers what is left. Example: 120
            // remaining with specials worth 90 skips them and moves on to weapons.
            if (quota <= specialScrapSum)
            {
                foreach (var item in specialScrap)
                {
                    quota -= item.scrapValue;
                    sellLater.Add(item);
                    if (quota <= 0)
                    {
                        ModifiedSellAndDisplayItemProfits(sellLater.ToArray(),
                            TimeOfDayRefs.Instance.profitQuota);
                        return;
                    }
                }
            }
            // Weapons are added one at a time; after each one, if the specials can cover the rest,
            // they are appended until the quota is met.
            foreach (var item in weaponScrap)
            {
                quota -= item.scrapValue;
                sellLater.Add(item);
                if (quota <= 0)
                {
                    ModifiedSellAndDisplayItemProfits(sellLater.ToArray(),
                        TimeOfDayRefs.Instance.profitQuota);
                    return;
                }
                // The special total is recomputed from the item list on every weapon iteration
                // rather than reusing specialScrapSum.
                if (quota <= specialScrap.GetScrapValues())
                {
                    foreach (var item2 in specialScrap)
                    {
                        quota -= item2.scrapValue;
                        sellLater.Add(item2);
                        if (quota <= 0)
                        {
                            ModifiedSellAndDisplayItemProfits(sellLater.ToArray(),
                                TimeOfDayRefs.Instance.profitQuota);
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Items are destroyed according to the scrap-clear settings before the profit quota's time
        /// is updated.
        /// </summary>
        public override void OnPostQuota()
        {
            DestroyItems(ScrapClearSettings, Logger);
            TimeOfDayRefs.Instance.UpdateProfitQuotaCurrentTime();
        }

        /// <summary>
        /// Quota and day are zero-based indices into GameData. A day index equal to that quota's
        /// day count returns false with a warning; with three days per quota, day 3 is the case the
        /// log text calls a company day.
        /// </summary>
        public bool TryGetDay(int quota, int day, [NotNullWhen(true)] out DayInfo? dayInfo)
        {
            dayInfo = null;
            if (GameData is null)
            {
                return false;
            }
            if (quota >= GameData.Quotas.Length)
            {
                Logger.Warning("Tried to InitDay Q{quota}D{day} but GameData doesn't have a QuotaInfo that high", quota, day);
                return false;
            }
            if (day >= GameData.Quotas[quota].Days.Length)
            {
                Logger.Warning("Tried to InitDay Q{quota}D{day} but QuotaInfo doesn't have a DayInfo that high, company day?", quota, day);
                return false;
            }
            dayInfo = GameData.Quotas[quota].Days[day];
            return true;
        }

        /// <summary>
        /// Does nothing when the day is unavailable, such as before GameData arrives or past the
        /// last day.
        /// </summary>
        public override void OnInitDay(int quota, int day)
        {
            if (!TryGetDay(quota, day, out var dayInfo))
            {
                return;
            }
            dayInfo.SetAsCurrent();
            Logger.Debug("Setting up Q{quota}D{day}. Moon is {@dayInfo}", quota, day, dayInfo);
        }

        public override HUDDisplayTip GetIntroTip()
        {
            return new HUDDisplayTip("Quota Race", "Use 'moons' on the terminal to see what moons are scheduled " +
                                                   "for this quota!");
        }
        /// <summary>
        /// Handles the data sent back after generation and applies it as the current schedule.
        /// </summary>
        [AthenaPacketHandler]
        private void HandleRaceGameDataPacket(RaceGameDataPacket packet)
        {
            Logger.Debug("Got race game data!");
            // GameData must be assigned before OnInitDay, because TryGetDay fails while it is
            // null.
            GameData = packet.GameData;
            OnInitDay(0, 0);
        }

        /// <summary>
        /// Turns a checkpoint packet into a chat line naming the crew looked up by its ID.
        /// </summary>
        [AthenaPacketHandler]
        private void HandleRaceCheckpointCompletedPacket(RaceCheckpointCompletedPacket packet)
        {
            var type = packet.Type;
            var crewID = packet.CrewID;
            var crewName = Match.Crews[crewID].Name;
            // Stays null for any checkpoint type not listed, and a chat message is still added.
            string? response = null;
            switch (type)
            {
                case RaceCheckpointType.Day:
                    {
                        response = $"{crewName} has completed Q{packet.Quota}D{packet.Day}";
                            }
                    break;
                case RaceCheckpointType.Quota:
                    {
                        response = $"{crewName} has completed Quota {packet.Quota}";
                        }
                    break;
                case RaceCheckpointType.Game:
                    {
                        response = $"{crewName} has completed the race in {packet.Placement.ToOrdinal()}";
                        }
                    break;
            }
            Match.MatchChat.Add(new Shared.Data.Chat.ChatMessage()
            {
                Message = response
            });
        }

        [AthenaPacketHandler]
        private void HandleGameOverPacket(GameOverPacket packet)
        {
            // Game-over handling requires race results and throws if they are missing.
            var results = packet.RaceResults ?? throw new NullReferenceException("packet.RaceResults was null");
            var builder = new StringBuilder();
            // The first entry of CrewPlacements is treated as the winning crew; its name and each
            // member's username are written to the end-of-run text.
            var winners = Match.Crews[results.CrewPlacements[0]];
            builder.AppendLine("Match winner: " + winners.Name);
            foreach (var user in winners.Users)
            {
                builder.AppendLine(user.Username);
            }
            HUDManager.Instance.EndOfRunStatsText.text = builder.ToString();
            // The coroutine is run on the HUDManager instance.
            HUDManager.Instance.StartCoroutine(HandleFiredAnimator());
        }
        /// <summary>
        /// After a delay so that the players have time to read the winners,
        /// the players are fired.
        /// </summary>
        private IEnumerator HandleFiredAnimator()
        {
            // The flag is cleared again after the wait, so the animator does not remain in the
            // game-over state.
            HUDManager.Instance.playersFiredAnimator.SetBool("gameOver", true);
            yield return new WaitForSeconds(5f);
            HUDManager.Instance.playersFiredAnimator.SetBool("gameOver", false);

        }

        /// <summary>
        /// Builds race data on this client when the server asks, then sends the result back to the
        /// server.
        /// </summary>
        [AthenaPacketHandler]
        private async Task HandleGenerateDataRequestPacket(GenerateDataRequestPacket packet)
        {
            Logger.Debug("Server requested this client generate race data.");
            // All DawnLib content sources need to be frozen, especially moons
            // since generating quota data requires the DawnLib registry to be frozen
            await LethalContent.Moons.WaitForFreezeAsync();
            Logger.Debug("DawnLib moons registry is frozen");
            // The generator factory receives the packet seed together with the current
            // IncludeDine, TargetQuota and duplicate-moon and duplicate-weather settings.
            var generator = DiomedesClientAPI.currentRaceGenerator(new(packet.Seed, GameSettings.IncludeDine, GameSettings.TargetQuota,
                GameSettings.AllowDuplicateMoonsInQuota, GameSettings.AllowDuplicateWeathersInQuota));
            Diomedes.API.RaceGameData rgd;
            try
            {
                rgd = await generator.Generate();
                // Output is rejected unless it has exactly TargetQuota quotas, each with exactly
                // three days.
                if (rgd.Quotas.Count != GameSettings.TargetQuota)
                {
                    throw new Exception($"Generator returned {rgd.Quotas.Count}, when TargetQuota = {GameSettings.TargetQuota}");
                }
                foreach (var quota in rgd.Quotas)
                {
                    if (quota.Days.Count != 3)
                    {
                        throw new Exception($"Generator returned {quota.Days.Count}, quotas are currently limited to " +
                                            $"exactly 3 days");
                    }
                }
            }
            catch (Exception e)
            {
                // On any generation or validation failure, the error is logged, a warning tip is
                // broadcast if a DawnNetworker instance exists, and no data is sent.
                Logger.Error("Exception while client was generating next knockout quota: {ex}", e);
                NetworkSingleton<DawnNetworker>.Instance?
                    .BroadcastDisplayTipClientRpc(new HUDDisplayTip("Error!",
                    "An exception occured while trying to generate the next quota, check the log for more details",
                    HUDDisplayTip.AlertType.Warning));
                return;
            }
            // The array is sized by TargetQuota; the count check above guarantees every generated
            // quota has a slot.
            var transferData = new RaceGameData()
            {
                Quotas = new QuotaInfo[GameSettings.TargetQuota]
            };
            // Each generated quota is converted to its shared transfer form at the same index.
            foreach (var (i, quota) in rgd.Quotas.WithIndex())
            {
                transferData.Quotas[i] = quota.ToSharedDTO();
            }
            transferData.DebugLog(Logger);
            DiomedesPlugin.NetworkManager.SendPacket(new RaceGameDataPacket()
            {
                GameData = transferData
            });
        }
        /// <summary>
        /// Requires a fixed amount for the given quota index, computed from the configured formula.
        /// </summary>
        public override QuotaRequirement DetermineQuota(int quota)
        {
            return QuotaRequirement.Set(GameSettings.Formula.CalculateForQuota(quota));
        }


        /// <summary>
        /// Each setting is shown under its group heading with the current value, and SetAndRefresh
        /// writes the edited value back into the settings object.
        /// </summary>
        public override void InitSettings(UI_MatchSettings settings)
        {
            base.InitSettings(settings);
            // Target quota is limited to between 1 and 20.
            settings.CreateNewSetting("Race Settings", IntInputMatchSetting.Create("Target Quota", GameSettings.TargetQuota, new BoundedRange(1, 20)),
                SetAndRefresh(GameSettings, (RaceGameSettings gameSettings, int value) => gameSettings.TargetQuota = value));

            settings.CreateNewSetting("Race Settings", IntInputMatchSetting.Create("Starting Quota Amount", GameSettings.Formula.Starting, new BoundedRange(0, 3000)),
                SetAndRefresh(GameSettings, (RaceGameSettings gameSettings, int value) => gameSettings.Formula.Starting = value));

            // A negative increase is allowed, within -3000 to 3000.
            settings.CreateNewSetting("Race Settings", IntInputMatchSetting.Create("Quota Increase Amount", GameSettings.Formula.LinearIncrease, new BoundedRange(-3000, 3000)),
                SetAndRefresh(GameSettings, (RaceGameSettings gameSettings, int value) => gameSettings.Formula.LinearIncrease = value));

            settings.CreateNewSetting("Race Settings", ToggleMatchSetting.Create("Allow Duplicate Moons In Quota", GameSettings.AllowDuplicateMoonsInQuota),
                SetAndRefresh(GameSettings, (RaceGameSettings gameSettings, bool value) => gameSettings.AllowDuplicateMoonsInQuota = value));

            settings.CreateNewSetting("Race Settings", ToggleMatchSetting.Create("Allow Duplicate Weathers In Quota", GameSettings.AllowDuplicateWeathersInQuota),
                SetAndRefresh(GameSettings, (RaceGameSettings gameSettings, bool value) => gameSettings.AllowDuplicateWeathersInQuota = value));

            settings.CreateNewSetting("Race Settings", ToggleMatchSetting.Create("Include Dine in Moon Pool", GameSettings.IncludeDine),
                SetAndRefresh(GameSettings, (RaceGameSettings gameSettings, bool value) => gameSettings.IncludeDine = value));

            settings.CreateNewSetting("Race Settings", ToggleMatchSetting.Create("Generate Locally", GameSettings.GenerateLocally),
                SetAndRefresh(GameSettings, (RaceGameSettings gameSettings, bool value) => gameSettings.GenerateLocally = value));

            // Max completions is limited to between 1 and 8.
            settings.CreateNewSetting("Race Settings", 
                IntInputMatchSetting.Create("Max Completions", GameSettings.MaxCompletions, new BoundedRange(1, 8)),
                SetAndRefresh(GameSettings, (RaceGameSettings gameSettings, int value) => gameSettings.MaxCompletions = value));

            // The dropdown index is cast straight to the enum, which matches only while its
            // members are numbered 0, 1, 2 and so on in declaration order.
            settings.CreateNewSetting("Race Settings",
                DropdownMatchSetting.Create("Completion Broadcast Mode", Enum.GetNames(typeof(CompletionBroadcastMode))),
                SetAndRefresh(GameSettings, (RaceGameSettings gameSettings, int value) => gameSettings.CompletionBroadcast = (CompletionBroadcastMode)value));

            // These toggles edit ScrapClearSettings, which OnDayStart and OnPostQuota read.
            settings.CreateNewSetting("ScrapClear Settings", ToggleMatchSetting.Create("Exclude Weapons from Scrap Clear", ScrapClearSettings.ExcludeCertainWeapons),
                SetAndRefresh(ScrapClearSettings, (ScrapClearSettings scrapClearSettings, bool value) => scrapClearSettings.ExcludeCertainWeapons = value));

            settings.CreateNewSetting("ScrapClear Settings", ToggleMatchSetting.Create("Allow Selling Dead Players", ScrapClearSettings.AllowSellingDeadPlayers),
                SetAndRefresh(ScrapClearSettings, (ScrapClearSettings scrapClearSettings, bool value) => scrapClearSettings.AllowSellingDeadPlayers = value));

            settings.CreateNewSetting("ScrapClear Settings", ToggleMatchSetting.Create("Auto Sell Items", ScrapClearSettings.AutoSell),
                SetAndRefresh(ScrapClearSettings, (ScrapClearSettings scrapClearSettings, bool value) => scrapClearSettings.AutoSell = value));
        }

        /// <summary>
        /// Registers the cached router so the same instance can later be unregistered.
        /// </summary>
        public override void RegisterNetworkHandlers(INetworkConnection conn)
        {
            base.RegisterNetworkHandlers(conn);
            conn.Register(Router);
        }

        public override void UnregisterNetworkHandlers(INetworkConnection conn)
        {
            base.UnregisterNetworkHandlers(conn);
            conn.Unregister(Router);
        }

        /// <summary>
        /// Built on first access and reused afterwards.
        /// </summary>
        private PacketRegister? _router;
        private PacketRegister Router
        {
            get
            {
                if (_router is null)
                {
                    // Maps each packet ID to a reader that decodes the packet and calls its
                    // handler.
                    _router = new PacketRegister()
                    .RegisterPacket(RaceGameDataPacket.ID, (reader, conn) =>
                    {
                        var packet = RaceGameDataPacket.AthenaReadFrom(reader);
                        HandleRaceGameDataPacket(packet);
                        // Synchronous handlers return an already completed task.
                        return Task.CompletedTask;
                    })
                    .RegisterPacket(RaceCheckpointCompletedPacket.ID, (reader, conn) =>
                    {
                        var packet = RaceCheckpointCompletedPacket.AthenaReadFrom(reader);
                        HandleRaceCheckpointCompletedPacket(packet);
                        return Task.CompletedTask;
                    })
                    .RegisterPacket(GameOverPacket.ID, (reader, conn) =>
                    {
                        var packet = GameOverPacket.AthenaReadFrom(reader);
                        HandleGameOverPacket(packet);
                        return Task.CompletedTask;
                    })
                    .RegisterPacket(GenerateDataRequestPacket.ID, (reader, conn) =>
                    {
                        var packet = GenerateDataRequestPacket.AthenaReadFrom(reader);
                        // The generate handler's own task is returned, so its asynchronous work is
                        // awaited by whatever runs the router.
                        return HandleGenerateDataRequestPacket(packet);
                    });
                }
                return _router;
            }
        }
    }
}
