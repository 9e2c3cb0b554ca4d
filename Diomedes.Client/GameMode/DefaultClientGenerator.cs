/*
 * Helpers for generating knockout quotas: Filter narrows a moon list to those eligible for a quota
 * tier, and CreateQuota draws three days with random seeds from such a pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Diomedes.API;
using Diomedes.Client.Util.Extensions;
using Dawn;
using Diomedes.Shared.Util.Extensions;

namespace Diomedes.Client.GameMode;

internal static class DefaultClientGeneratorHelpers
{
    internal static QuotaInfo CreateQuota(Random random, bool duplicateMoons, List<DawnMoonInfo> moonPool)
    {
        // Three moons are required even when duplicates are allowed.
        if (moonPool.Count < 3)
            throw new Exception(
                $"Couldn't generate next knockout quota! Only {moonPool.Count} moons are possible");
        List<DayInfo> days = [];
        var moons = moonPool.ToList();
        for (var day = 0; day < 3; day++)
        {
            var moon = random.NextItem(moons);
            // Removing the picked moon from the working copy keeps days distinct without altering
            // the caller's pool.
            if (!duplicateMoons) moons.Remove(moon);

            days.Add(new DayInfo(moon.Key.ToDiomedesKey(), null, random.Next()));
        }

        return new QuotaInfo(days);
    }

    internal static List<DawnMoonInfo> Filter(IEnumerable<DawnMoonInfo> moons, bool includeDine, NamespacedKey tag)
    {
        return moons.Where(moon =>
        {
            // Gordion and moons tagged for exclusion are never eligible, whatever their tier tags.
            if (moon.HasTag(DiomedesTags.MoonGenExclude) || moon.Key == MoonKeys.Gordion)
                return false;

            if (!includeDine)
                if (moon.Key == MoonKeys.Dine)
                    return false;
            if (moon.HasTag(tag)) return true;
            // A moon with none of the three tier tags is kept for every tier, with a warning.
            var hasNoDiomedesTag = !new List<NamespacedKey>
            {
                DiomedesTags.Earlygame,
                DiomedesTags.Midgame,
                DiomedesTags.Lategame
            }.Any(moon.HasTag);
            if (hasNoDiomedesTag) DiomedesPlugin.Logger.Warning("{Moon} does not have any of the diomedes tags, defaulting to every quota", moon.Key);
            return hasNoDiomedesTag;

        })
            .ToList();
    }
}
