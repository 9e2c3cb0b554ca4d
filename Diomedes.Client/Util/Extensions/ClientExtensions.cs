/*
 * Conversion helpers between client game types and shared data. SetAsCurrent applies a shared day
 * to the running round by setting its seed, weather and moon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dawn;
using Dawn.Internal;
using Diomedes.API;
using Diomedes.Shared;
using Diomedes.Shared.Data;
using Diomedes.Shared.Packets;
using SharedDayInfo = Diomedes.Shared.GameMode.DayInfo;
using SharedQuotaInfo = Diomedes.Shared.GameMode.Race.QuotaInfo;

namespace Diomedes.Client.Util.Extensions;

public static class ClientExtensions
{
    public static string ToOrdinal(this int number) => DiomedesHelpers.ToOrdinal(number);

    public static IEnumerable<(int Index, T Item)> WithIndex<T>(this IEnumerable<T> source) => source.Select((item, index) => (index, item));

    /// <summary>
    /// Scales each 0–255 channel to 0–1 and makes the colour opaque; for example, (255, 128, 0)
    /// gives about (1, 0.502, 0, 1).
    /// </summary>
    public static UnityEngine.Color ToUnityColor(this DColor color) => new(color.Red / 255f, color.Green / 255f, color.Blue / 255f, 1f);

    public static string FormatLength(this ActiveClientRestriction restriction) =>
        restriction.IsPermanent() ? "permanently" : $"until {restriction.AsDateTime():yyyy-MM-dd HH:mm}";

    public static DiomedesKey ToDiomedesKey(this NamespacedKey key) => new(key.Namespace, key.Key);

    /// <summary>
    /// A day without a weather key is sent with an empty WeatherKey string.
    /// </summary>
    public static SharedQuotaInfo ToSharedDTO(this QuotaInfo quota) => new()
    {
        Days = quota.Days.Select(day => new SharedDayInfo
        {
            MoonKey = day.MoonKey.Key,
            WeatherKey = day.WeatherKey?.Key ?? string.Empty,
            Seed = day.Seed,
        }).ToArray()
    };

    /// <summary>
    /// Routes the ship to the day's moon, with the day's seed and weather. Only the lobby host routes.
    /// </summary>
    public static void SetAsCurrent(this SharedDayInfo day)
    {
        var startOfRound = StartOfRound.Instance;
        // Only the server side of the lobby sets the round; clients return here.
        if (startOfRound == null || !startOfRound.IsServer) return;

        var moon = LethalContent.Moons[NamespacedKey.ForceParse(day.MoonKey).AsTyped<DawnMoonInfo>()];
        startOfRound.overrideRandomSeed = true;
        startOfRound.overrideSeedNumber = day.Seed;
        // Underscores are removed and case is ignored, so "dust_clouds" matches DustClouds. A key
        // that matches nothing gives None.
        moon.Level.currentWeather = Enum.TryParse(day.WeatherKey.Replace("_", string.Empty), true, out LevelWeatherType weather)
            ? weather
            : LevelWeatherType.None;
        // Only sends the level change when the moon differs, and passes the current group credits.
        if (startOfRound.currentLevel != moon.Level)
            startOfRound.ChangeLevelServerRpc(moon.Level.levelID, TerminalRefs.Instance.groupCredits);
    }
}
