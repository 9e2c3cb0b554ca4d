/*
 * Produces knockout quotas one at a time by filtering a fixed moon pool by a game-stage tag and
 * passing the result, with a seeded random, to shared helpers. The random is created once from the
 * settings seed, so the same seed, pool and settings yield the same quota sequence.
 */
using Dawn;
using Diomedes.API;
using Diomedes.Client.API;
using Serilog;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Diomedes.Client.GameMode.Knockout
{
    internal class DefaultClientKnockoutGenerator : IClientKnockoutGenerator
    {
        private ClientKnockoutGenSettings _settings;
        private List<DawnMoonInfo> _moonPool;
        private System.Random _random;
        private int _currentQuota = 0;
        public DefaultClientKnockoutGenerator(ClientKnockoutGenSettings settings, List<DawnMoonInfo> moonPool)
        {
            _settings = settings;
            _moonPool = moonPool;
            _random = new System.Random(_settings.Seed);
        }

        public NamespacedKey<IClientKnockoutGenerator> TypedKey => DiomedesKeys.DefaultKOClientGenerator;
        public NamespacedKey Key => TypedKey;
        public async Task<QuotaInfo> GenerateNext()
        {
            // Incremented before use, so the first call works on quota 1.
            _currentQuota++;
            DiomedesPlugin.CurrentMatch.GameMode.Logger.Debug("default client knockout generator. quota: {CurrentQuota}; tag: {Tag}", _currentQuota, GetTagForQuota(_currentQuota));
            var filteredPool = DefaultClientGeneratorHelpers.Filter(_moonPool, _settings.IncludeDine, GetTagForQuota(_currentQuota));
            return DefaultClientGeneratorHelpers.CreateQuota(_random, _settings.AllowDuplicateMoons, filteredPool);
        }

        private NamespacedKey GetTagForQuota(int quota)
        {
            // With SafeQuotas 2 and Lives 4, quotas 1–2 are early game, 3–4 midgame and 5 onward
            // late game; if Lives does not exceed SafeQuotas, midgame is never chosen.
            if (quota <= _settings.SafeQuotas)
            {
                return DiomedesTags.Earlygame;
            }
            if(quota <= _settings.Lives)
            {
                return DiomedesTags.Midgame;
            }
            return DiomedesTags.Lategame;
        }
    }
}
