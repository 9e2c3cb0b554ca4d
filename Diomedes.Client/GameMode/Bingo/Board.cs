/*
 * Builds bingo boards and registers the built-in bingo challenges. BingoHandler.Setup first has
 * BingoPatches hook game methods into static events. It then defines capped challenge groups and
 * challenges keyed in the "diomedes" namespace, attaching each challenge to its groups.
 * BingoBoardGenerator fills a 5 by 5 board by drawing challenges at random without replacement.
 * Each square is stored as a key plus an index into the board's namespace array. Challenges derive
 * from BingoChallenge, or from BingoProgressChallenge for fractional progress, report completion
 * once through an event, and describe their square with a BingoUIState.
 */
using Dawn;
using Diomedes.Client.API;
using Diomedes.Shared.GameMode.Bingo;
using Diomedes.Shared.Util.Extensions;
using GameNetcodeStuff;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Diomedes.Client.GameMode.Bingo
{
    /// <summary>
    /// Draws a board from the challenge list given to its constructor. Each drawn entry is taken
    /// out of that same list object, so the entry cannot be drawn again by this generator or by a
    /// later Generate call, and the caller's list shrinks by 25 per board.
    /// </summary>
    internal class BingoBoardGenerator
    {
        private readonly System.Random _random;
        private readonly List<ChallengeInfo> _challenges;
        private readonly string[] _namespaces;
        private readonly int _size;
        public BingoBoardGenerator(System.Random _random, List<ChallengeInfo> _challenges) 
        {
            this._random = _random;
            this._challenges = _challenges;
            // Captured once, before any draws, with one entry per challenge including duplicates.
            // Because of this, indices into it stay valid after challenges are removed and match
            // the Namespaces array attached to every board this generator returns.
            _namespaces = _challenges.Select(it => it.Key.Namespace).ToArray();
            // Board side length, so Generate draws _size * _size challenges, 25 here.
            _size = 5;
        }

        public BingoBoard Generate()
        {
            var squares = new BingoSquare[_size, _size];
            for(int i = 0; i < _size; i++)
            {
                for(int y = 0; y < _size; y++)
                {
                    // A random pick followed by Remove gives sampling without replacement, and
                    // Remove takes out the first entry equal to the pick.
                    var newChallenge = _random.NextItem(_challenges);
                    _challenges.Remove(newChallenge);

                    // NamespaceID is the first position of the challenge's namespace in
                    // _namespaces. With namespaces ["diomedes", "diomedes", "other"], a "diomedes"
                    // challenge gets 0 and an "other" challenge gets 2, and a reader resolves the
                    // id through the board's Namespaces array.
                    var square = new BingoSquare
                    {
                        Key = newChallenge.Key.Key,
                        NamespaceID = (byte)System.Array.IndexOf(_namespaces, newChallenge.Key.Namespace)
                    };
                    squares[i, y] = square;
                }
            }
            return new BingoBoard
            {
                Namespaces = _namespaces,
                Squares = squares
            };
        }
    }
    /// <summary>
    /// A challenge that can be completed on a bingo board.
    /// </summary>
    public abstract class BingoChallenge
    {
        /// <summary>
        /// Whether or not the challenge is currently completed.
        /// </summary>
        public bool IsCompleted { get; private set; }
        /// <summary>
        /// Starts with an empty handler so Complete can invoke it without a null check when nobody
        /// has subscribed.
        /// </summary>
        internal event Action OnCompleted = () => { };
        /// <summary>
        /// Hook that derived challenges may override; the base version does nothing.
        /// </summary>
        internal protected virtual void Cleanup() { }
        /// <summary>
        /// Set this challenge to completed.
        /// </summary>
        protected void Complete()
        {
            // Makes completion one-shot: repeated calls leave the state unchanged and raise
            // OnCompleted only the first time.
            if (IsCompleted) return;
            IsCompleted = true;
            OnCompleted();
        }

        /// <summary>
        /// Create a <see cref="BingoUIState"/> instance for this challenge
        /// </summary>
        public abstract BingoUIState CreateUI();
    }
    internal static class BingoHandler
    {
        /// <summary>
        /// Taken from the plugin's logger when this class is first used.
        /// </summary>
        private static Serilog.ILogger _logger = DiomedesPlugin.Logger;
        /// <summary>
        /// Builds a challenge key in the "diomedes" namespace, for example "kill_" followed by an
        /// enemy key's Key part.
        /// </summary>
        private static NamespacedKey<ChallengeInfo> Challenge(string value) => NamespacedKey<ChallengeInfo>.From("diomedes", value);

        /// <summary>
        /// Installs the game hooks before registering anything, then runs each registration helper
        /// in turn. Each helper defines its group and attaches its challenges to it.
        /// </summary>
        internal static void Setup()
        {
            BingoPatches.Init();

            // The combat group, capped at 3, is defined here rather than in a helper; EnemyKills
            // refers to it by key instead of by a returned group object.
            DiomedesClientAPI.DefineBingoChallengeGroup(DiomedesKeys.CombatGroup, builder =>
            {
                builder.WithMaxAmount(3);
            });
            VisitMoons();
            LandEclipsed();
            PlayerDeaths();
            EnemyKills();
            ScrapCollected();
            TotalScrapCollectedInADay();
            TimesFulfilledQuota();
            ApparatusOverQuota();
            ExplodeJetpack();
            ShipTeleporter();
            _logger.Information("Registered {ChallengeCount} bingo challenges", DiomedesContent.Challenges.Count);
        }

        private static void ExplodeJetpack()
        {
            // Registered with an empty builder, so unlike every other challenge here it joins no
            // group.
            DiomedesClientAPI.DefineBingoChallenge(Challenge("explode_jetpack"), () => new Challenges.BC_ExplodeJetpack(), builder =>
            {
            });
        }

        private static void ApparatusOverQuota()
        {
            // The group object returned here is what AddToGroup receives below.
            var apparatusGroup = DiomedesClientAPI.DefineBingoChallengeGroup(DiomedesKeys.ApparatusGroup, builder =>
            {
                builder.WithMaxAmount(1);
            });

            DiomedesClientAPI.DefineBingoChallenge(Challenge("collect_apparatus_everyday"), () => new Challenges.BC_ApparatusOverQuota(), builder =>
            {
                builder.AddToGroup(apparatusGroup);
            });
        }

        private static void VisitMoons()
        {
            var visitMoonsGroup = DiomedesClientAPI.DefineBingoChallengeGroup(DiomedesKeys.VisitMoonGroup, builder =>
            {
                builder.WithMaxAmount(2);
            });
            var moonsToVisit = new List<(NamespacedKey<Dawn.DawnMoonInfo> Key, string Name)>
            {
                (MoonKeys.Rend, "Rend"),
                (MoonKeys.Dine, "Dine"),
                (MoonKeys.Titan, "Titan")
            };

            // The display names are discarded and only the key is used, giving keys of the form
            // "visit_" plus the moon key's Key. Each iteration gets a fresh moonKey variable, so
            // every factory captures its own moon.
            foreach(var (moonKey, __) in moonsToVisit)
            {
                DiomedesClientAPI.DefineBingoChallenge(Challenge($"visit_{moonKey.Key}"), () => new Challenges.BC_LandOnMoon { MoonKey = moonKey }, builder =>
                {
                    builder.AddToGroup(visitMoonsGroup);
                });
            }
        }

        private static void LandEclipsed()
        {
            var landEclipsedGroup = DiomedesClientAPI.DefineBingoChallengeGroup(DiomedesKeys.LandEclipsedGroup, builder =>
            {
                builder.WithMaxAmount(2);
            });

            var specificMoons = new List<(NamespacedKey<Dawn.DawnMoonInfo> Key, string Name)>
            {
                (null, "any moon"),
                (MoonKeys.Rend, "Rend"),
                (MoonKeys.Dine, "Dine"),
                (MoonKeys.Titan, "Titan"),
                (MoonKeys.Artifice, "Artifice"),
                (MoonKeys.Embrion, "Embrion")
            };
            foreach (var (moonKey, __) in specificMoons)
            {
                // The null entry stands for any moon: its key becomes "land_any_eclipsed" and its
                // challenge gets a null MoonKey with the eclipsed weather key. All six challenges
                // share one group with a max amount of 2.
                DiomedesClientAPI.DefineBingoChallenge(Challenge($"land_{moonKey?.Key ?? "any"}_eclipsed"), () => new Challenges.BC_LandOnMoon { MoonKey = moonKey, WeatherKey = WeatherKeys.Eclipsed }, builder =>
                {
                    builder.AddToGroup(landEclipsedGroup);
                });
            }
        }

        private static void PlayerDeaths()
        {
            var playerDeaths = DiomedesClientAPI.DefineBingoChallengeGroup(DiomedesKeys.PlayerDeathsGroup, builder =>
            {
                builder.WithMaxAmount(1);
            });
            // The drowning challenge also sets DeathLocation to Inside, while the abandoned
            // challenge below sets only CauseOfDeath.
            DiomedesClientAPI.DefineBingoChallenge(Challenge("drown_inside"), () => new Challenges.BC_PlayerDeath("Drown while inside") { DeathLocation = Challenges.BC_PlayerDeath.Location.Inside, CauseOfDeath = CauseOfDeath.Drowning }, builder =>
            {
                builder.AddToGroup(playerDeaths);
            });
            DiomedesClientAPI.DefineBingoChallenge(Challenge("abandoned"), () => new Challenges.BC_PlayerDeath("Be abandonded from the ship") { CauseOfDeath = CauseOfDeath.Abandoned }, builder =>
            {
                builder.AddToGroup(playerDeaths);
            });
        }

        private static void EnemyKills()
        {
            var specificEnemyKills = DiomedesClientAPI.DefineBingoChallengeGroup(DiomedesKeys.SpecificEnemyKillsGroup, builder =>
            {
                builder.WithMaxAmount(1);
            });
            var specificEnemies = new List<(NamespacedKey<Dawn.DawnEnemyInfo> Key, string Name)>
            {
                (EnemyKeys.Maneater, "a Maneater"),
                (EnemyKeys.Flowerman, "a Bracken"),
                (EnemyKeys.Hoardingbug, "a Hoarding Bug"),
                (EnemyKeys.Butler, "a Butler"),
                (EnemyKeys.Nutcracker, "a Nut Cracker"),
                (EnemyKeys.BunkerSpider, "a Spider"),
                (EnemyKeys.Masked, "a Masked"),
                (EnemyKeys.Crawler, "a Thumper"),
                (EnemyKeys.MouthDog, "an Eyeless Dog"),
                (EnemyKeys.Centipede, "a Snare Flea"),
                (EnemyKeys.ForestGiant, "a Giant"),
                (EnemyKeys.Baboonhawk, "Baboon Hawk")
            };

            // Unlike the moon loops, the display name is passed into the challenge. Each kill
            // challenge joins both the specific-kills group (max 1) and the combat group defined
            // in Setup (max 3).
            foreach(var (enemyKey, enemyName) in specificEnemies)
            {
                DiomedesClientAPI.DefineBingoChallenge(Challenge($"kill_{enemyKey.Key}"), () => new Challenges.BC_EnemyDeath(enemyName) { EnemyKey = enemyKey }, builder =>
                {
                    builder.AddToGroup(specificEnemyKills)
                            .AddToGroup(DiomedesKeys.CombatGroup);
                });
            }
        }

        private static void ScrapCollected()
        {
            var group = DiomedesClientAPI.DefineBingoChallengeGroup(DiomedesKeys.SpecificScrapCollectedGroup, builder =>
            {
                builder.WithMaxAmount(2);
            });

            var specificScraps = new List<(NamespacedKey<Dawn.DawnItemInfo> Key, string Name)>
            {
                (ItemKeys.Goldbar, "a Gold Bar"),
                (ItemKeys.Cashregister, "a Cash Register")
            };
            // These two challenges set only ItemKey, whereas the duck and beehive challenges below
            // also set MaxValue.
            foreach(var (itemKey, itemName) in specificScraps)
            {
                DiomedesClientAPI.DefineBingoChallenge(Challenge($"collect_{itemKey.Key}"), () => new Challenges.BC_CollectScrap(itemName) { ItemKey = itemKey }, builder =>
                {
                    builder.AddToGroup(group);
                });
            }

            DiomedesClientAPI.DefineBingoChallenge(Challenge("collect_worthless_duck"), () => new Challenges.BC_CollectScrap("a Rubber Ducky") { ItemKey = ItemKeys.RubberDucky, MaxValue = 25}, builder =>
            {
                builder.AddToGroup(group);
            });

            DiomedesClientAPI.DefineBingoChallenge(Challenge("collect_three_beehives"), () => new Challenges.BC_CollectScrap("Beehives") { ItemKey = ItemKeys.Hive, UseCountNotValue = true, MaxValue = 3, ResetDaily = true }, builder =>
            {
                builder.AddToGroup(group);
            });
        }

        private static void TotalScrapCollectedInADay()
        {
            var group = DiomedesClientAPI.DefineBingoChallengeGroup(DiomedesKeys.TotalDayScrapGroup, builder =>
            {
                builder.WithMaxAmount(1);
            });

            // Five challenges, "collect_300_day_total" through "collect_1200_day_total", all share
            // one group with a max amount of 1.
            var amounts = new int[] { 300, 500, 700, 1000, 1200 };
            foreach(var amount in amounts)
            {
                DiomedesClientAPI.DefineBingoChallenge(Challenge($"collect_{amount}_day_total"), () => new Challenges.BC_CollectScrapInDay(amount), builder =>
                {
                    builder.AddToGroup(group);
                });
            }
        }

        private static void TimesFulfilledQuota()
        {
            var group = DiomedesClientAPI.DefineBingoChallengeGroup(DiomedesKeys.TimesFulfilledQuotaGroup, builder =>
            {
                builder.WithMaxAmount(1);
            });
            // Six challenges, "fulfill_quota_1" through "fulfill_quota_6", each pass their number
            // to BC_FulfillQuota and share one group with a max amount of 1.
            var amounts = new int[] { 1, 2, 3, 4, 5, 6 };
            foreach(var quota in amounts)
            {
                DiomedesClientAPI.DefineBingoChallenge(Challenge($"fulfill_quota_{quota}"), () => new Challenges.BC_FulfillQuota(quota), builder =>
                {
                    builder.AddToGroup(group);
                });
            }
        }

        private static void ShipTeleporter()
        {
            var group = DiomedesClientAPI.DefineBingoChallengeGroup(DiomedesKeys.ShipTeleporterGroup, builder =>
            {
                builder.WithMaxAmount(1);
            });

            DiomedesClientAPI.DefineBingoChallenge(Challenge("inverse_paid_escape"), () => new Challenges.BC_InversePaid(), builder =>
            {
                builder.AddToGroup(group);
            });
        }
    }

    /// <summary>
    /// Turns hooked game methods into static events that challenges subscribe to. Every event
    /// starts with an empty handler so it can be raised without a null check.
    /// </summary>
    internal static class BingoPatches
    {
        internal static event Action<DawnMoonInfo> OnLand = a => { };
        internal static event Action<EnemyAI> OnEnemyKilled = a => { };
        internal static event Action<PlayerControllerB, CauseOfDeath> OnPlayerDied = (a, b) => { };
        internal static event Action<GrabbableObject> OnScrapCollected = a => { };
        internal static event Action<int> OnEndOfDay = a => { };
        internal static event Action OnNewQuota = () => { };
        internal static event Action<JetpackItem> OnExplodeJetpack = a => { };
        internal static event Action<PlayerControllerB, ShipTeleporter> OnPlayerShipTeleport = (a, b) => { };
        internal static event Action<PlayerControllerB, EntranceTeleport> OnPlayerEntranceTeleport = (a, b) => { };



        /// <summary>
        /// Called from BingoHandler.Setup and attaches one hook per event. Each hook subscription
        /// made here stays in place for the rest of the session.
        /// </summary>
        internal static void Init()
        {
            On.StartOfRound.OnShipLandedMiscEvents += TrackOnLand;
            On.GameNetcodeStuff.PlayerControllerB.KillPlayer += TrackOnPlayerDied;
            On.EnemyAI.KillEnemy += TrackOnEnemyKilled;
            On.RoundManager.CollectNewScrapForThisRound += TrackOnScrapCollected;
            On.StartOfRound.EndOfGame += TrackOnEndOfDay;
            On.TimeOfDay.SetNewProfitQuota += TrackOnNewQuota;
            On.JetpackItem.ExplodeJetpackServerRpc += TrackOnExplodeJetpack;
            On.ShipTeleporter.SetPlayerTeleporterId += TrackOnPlayerTeleport;
            On.EntranceTeleport.TeleportPlayerServerRpc += TrackOnPlayerEntranceTeleport;


        }

        private static void TrackOnPlayerEntranceTeleport(On.EntranceTeleport.orig_TeleportPlayerServerRpc orig, EntranceTeleport self, int playerObj)
        {
            orig(self, playerObj);
            // The original always runs, but the event fires only when the RPC execution stage
            // reads None after the original returns.
            if (self.__rpc_exec_stage != Unity.Netcode.NetworkBehaviour.__RpcExecStage.None) return;
            // playerObj is used directly as an index into the round's allPlayerScripts array.
            OnPlayerEntranceTeleport(StartOfRound.Instance.allPlayerScripts[playerObj], self);
        }

        private static void TrackOnPlayerTeleport(On.ShipTeleporter.orig_SetPlayerTeleporterId orig, ShipTeleporter self, PlayerControllerB playerScript, int teleporterId)
        {
            orig(self, playerScript, teleporterId);
            // Teleporter ids 1 and 2 raise the same event, and any other id raises nothing.
            if(teleporterId == 1)
            {
                OnPlayerShipTeleport(playerScript, self);
            }
            if(teleporterId == 2)
            {
                OnPlayerShipTeleport(playerScript, self);
            }
        }

        private static void TrackOnExplodeJetpack(On.JetpackItem.orig_ExplodeJetpackServerRpc orig, JetpackItem self)
        {
            orig(self);
            // Same filter as the entrance teleport hook: the event is raised only when the RPC
            // stage is None after the original ran.
            if (self.__rpc_exec_stage != Unity.Netcode.NetworkBehaviour.__RpcExecStage.None) return;
            OnExplodeJetpack(self);
        }

        private static void TrackOnNewQuota(On.TimeOfDay.orig_SetNewProfitQuota orig, TimeOfDay self)
        {
            orig(self);
            OnNewQuota();
        }

        private static System.Collections.IEnumerator TrackOnEndOfDay(On.StartOfRound.orig_EndOfGame orig, StartOfRound self, int bodiesInsured, int connectedPlayersOnServer, int scrapCollected)
        {
            // Raised before the original is even called, so subscribers receive the day's scrap
            // total before any of the end-of-game routine executes.
            OnEndOfDay(scrapCollected);
            return orig(self, bodiesInsured, connectedPlayersOnServer, scrapCollected);
        }

        private static void TrackOnPlayerDied(On.GameNetcodeStuff.PlayerControllerB.orig_KillPlayer orig, PlayerControllerB self, Vector3 bodyVelocity, bool spawnBody, CauseOfDeath causeOfDeath, int deathAnimation, Vector3 positionOffset, bool setOverrideDropItems)
        {
            orig(self, bodyVelocity, spawnBody, causeOfDeath, deathAnimation, positionOffset, setOverrideDropItems);
            OnPlayerDied(self, causeOfDeath);
        }

        private static void TrackOnScrapCollected(On.RoundManager.orig_CollectNewScrapForThisRound orig, RoundManager self, GrabbableObject scrapObject)
        {
            // Non-scrap items, items already in scrapDroppedInShip and items carried over from
            // earlier rounds still go through the original, but they raise no event. The test is
            // made before the original runs, so it sees the state from before this call.
            if (!scrapObject.itemProperties.isScrap || self.scrapDroppedInShip.Contains(scrapObject) || scrapObject.scrapPersistedThroughRounds) { orig(self, scrapObject); return; }
            orig(self, scrapObject);
            
            OnScrapCollected(scrapObject);
        }

        private static void TrackOnEnemyKilled(On.EnemyAI.orig_KillEnemy orig, EnemyAI self, bool destroy)
        {
            orig(self, destroy);
            // Raised after the original for every KillEnemy call, regardless of the destroy flag.
            OnEnemyKilled(self);
        }

        private static void TrackOnLand(On.StartOfRound.orig_OnShipLandedMiscEvents orig, StartOfRound self)
        {
            orig(self);
            // Resolves the Dawn info of the current level after the original landing events have
            // run.
            OnLand(StartOfRound.Instance.currentLevel.GetDawnInfo());
        }
    }

    /// <summary>
    /// A challenge with measurable progress. Must have <see cref="SetProgress(float)"/> called
    /// </summary>
    public abstract class BingoProgressChallenge : BingoChallenge
    {
        /// <summary>
        /// How close the challenge is to completion. One-indexed 0 = 0%, 1 = 100%. Read only use <see cref="SetProgress(float)"/> to update the progress.
        /// </summary>
        public float CurrentProgress { get; private set; } = 0;
        public event Action<float> OnNewProgress = a => { };

        /// <summary>
        /// Update how close to completion this challenge is. One-indexed 0 = 0%, 1 = 100%.
        /// </summary>
        protected internal void SetProgress(float newProgress)
        {
            // Once the challenge is complete, later updates are dropped and no progress event is
            // raised.
            if(IsCompleted) { return; }
            // Subscribers are notified before CurrentProgress is assigned, so a handler that reads
            // it still sees the previous value.
            OnNewProgress(newProgress);
            CurrentProgress = newProgress;

            // The value is stored without clamping: 0.5 stores 0.5, and 1.3 stores 1.3 and then
            // completes the challenge.
            if (newProgress >= 1f)
            {
                Complete();
            }
        }
    }
    /// <summary>
    /// Data class representing state for a challenge on a bingo board.
    /// </summary>
    public class BingoUIState
    {
        /// <summary>
        /// The name of this challenge, can be left as <c>null</c> if you do not require names above carosuel
        /// </summary>
        public string Name { get; set; } = "<TODO>";

        /// <summary>
        /// The local list of sprites currently in the carosuel feed
        /// </summary>
        public List<Sprite> CarosuelSprites { get; } = new List<Sprite>();

        /// <summary>
        /// Insert a sprite into the carosuel list
        /// </summary>
        public BingoUIState AddCarosuelSprite(Sprite sprite)
        {
            CarosuelSprites.Add(sprite);
            // Returns the same instance so several sprites can be added in one chained expression.
            return this;
        }
    }

    public class ChallengeGroup : Dawn.INamespaced<ChallengeGroup>
    {
        internal ChallengeGroup(NamespacedKey<ChallengeGroup> typedKey, int? maxAmount)
        {
            this.TypedKey = typedKey;
            this.MaxAmount = maxAmount;
        }

        /// <summary>
        /// The <see cref="NamespacedKey{T}"/> for this group
        /// </summary>
        public NamespacedKey<ChallengeGroup> TypedKey { get; }
        /// <summary>
        /// Untyped view of TypedKey, exposed for the INamespaced interface.
        /// </summary>
        public NamespacedKey Key => TypedKey;

        /// <summary>
        /// The max amount of challenges generated from this group
        /// </summary>
        public int? MaxAmount { get; }
    }

    public class ChallengeGroupBuilder
    {
        private NamespacedKey<ChallengeGroup> _key;
        /// <summary>
        /// Stays null unless WithMaxAmount is called, in which case Build creates a group whose
        /// MaxAmount is null.
        /// </summary>
        private int? _maxAmount;

        internal ChallengeGroupBuilder(NamespacedKey<ChallengeGroup> key)
        {
            _key = key;
        }


        /// <summary>
        /// Set the max amount of challenges in the group.
        /// </summary>
        public ChallengeGroupBuilder WithMaxAmount(int maxAmount)
        {
            // A later call overwrites the value set by an earlier one.
            _maxAmount = maxAmount;
            return this;
        }


        internal ChallengeGroup Build()
        {
            return new ChallengeGroup(_key, _maxAmount);
        }
    }
}
