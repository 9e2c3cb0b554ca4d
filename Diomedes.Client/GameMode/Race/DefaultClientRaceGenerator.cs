using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Diomedes.API;
using Diomedes.Client.API;
using Dawn;

namespace Diomedes.Client.GameMode.Race
{
    /// <summary>
    /// The default generator that takes a range of settings
    /// and RaceGameSettings, and produces a Quota list from the
    /// MoonPool argument it is given at construction.
    /// </summary>
    /// <param name="settings">Settings client used for generation such as allowed duplicates, target quota and include dine</param>
    /// <param name="moonPool">Moon pool calculated from settings and registry</param>
    internal class DefaultClientRaceGenerator(ClientRaceGenSettings settings, List<DawnMoonInfo> moonPool) : IClientRaceGenerator
    {
        private ClientRaceGenSettings _settings = settings;
        private List<DawnMoonInfo> _moonPool = moonPool;
        /// <summary>
        /// A seeded Random makes the output repeat for the same seed and moon pool. The instance is
        /// shared across quotas, so a second Generate call continues the sequence.
        /// </summary>
        private Random _random = new Random(settings.Seed);

        public NamespacedKey<IClientRaceGenerator> TypedKey => DiomedesKeys.DefaultRaceClientGenerator;
        public NamespacedKey Key => TypedKey;

        /// <summary>
        /// Generate a new RaceGameData from the settings given originally to this default generator.
        /// This is ran on a client when the packet requesting generation of race data is recieved.
        /// </summary>
        /// <returns>Task containing an instance of type RaceGameData</returns>
        public Task<RaceGameData> Generate()
        {
            var quotas = new List<QuotaInfo>();
            for (int i = 0; i < _settings.TargetQuota; i++)
            {
                // The pool is filtered again for every quota by that quota's stage tag.
                quotas.Add(DefaultClientGeneratorHelpers.CreateQuota(_random, _settings.AllowDuplicateMoons,
                    DefaultClientGeneratorHelpers.Filter(_moonPool, _settings.IncludeDine, GetTagForQuota(i))));
            }
            return Task.FromResult(new RaceGameData(quotas));
        }

        /// <summary>
        /// Splits the quotas into thirds. Example: with TargetQuota 5, quotas 0 and 1 are early (0
        /// and 3 are below 5), quotas 2 and 3 are mid (6 and 9 are below 10), and quota 4 is late.
        /// </summary>
        private NamespacedKey GetTagForQuota(int quota)
        {
            if (quota * 3 < _settings.TargetQuota)
            {
                return DiomedesTags.Earlygame;
            }
            if (quota * 3 < _settings.TargetQuota * 2)
            {
                return DiomedesTags.Midgame;
            }
            return DiomedesTags.Lategame;
        }
    }
}
