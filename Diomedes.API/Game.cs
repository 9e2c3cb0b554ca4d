/*
 * Immutable records describing a match, its crews and events, and the results of each day; a quota
 * is a list of days, each picking a moon, weather and seed.
 */
using System;
using System.Collections.Generic;

namespace Diomedes.API;

public sealed record Match(
    int ID,
    MatchType MatchType,
    List<Crew> Crews,
    IGameModeData? GameData,
    List<IGameEvent> Events);

public sealed record DayInfo(
    /// <summary>
    /// A <see cref="DiomedesKey"/> to select a moon.
    /// </summary>
    DiomedesKey MoonKey,
    DiomedesKey WeatherKey,
    int Seed);

public sealed record QuotaInfo(List<DayInfo> Days);

public sealed record DayResults(int Quota, int Day, int ScrapBottomLine, int CollectedScrap, List<PlayerResults> Players, DayResults.Flags Extra)
{
    [Flags]
    public enum Flags
    {
        None = 0,
        /// <summary>
        /// Apparatus uses bit 1 (value 2), so bit 0 stays unused; combine flags with bitwise OR and
        /// test them with HasFlag.
        /// </summary>
        Apparatus = 1 << 1
    }
}

public sealed record PlayerResults(Guid UserID, bool Lived);

public sealed record RaceQuotaCompleted(
    DateTime Timestamp,
    CrewID CrewID,
    int Quota) : IGameEvent;

public sealed record DayCompleted(
    DateTime Timestamp,
    CrewID CrewID,
    DayResults Results) : IGameEvent;
