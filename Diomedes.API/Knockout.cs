/*
 * Knockout-mode records hold game data with quota info and an optional winning crew, plus
 * timestamped day-start and leaderboard events.
 */
using System;
using System.Collections.Generic;

namespace Diomedes.API
{
    public sealed record KnockoutGameData(List<QuotaInfo> Quotas, CrewID? WinningCrew) : IGameModeData;
    public sealed record KnockoutLeaderboardEntry(CrewID CrweID, int SoldAmount, bool LostLife);

    public sealed record KOStartDay(DateTime Timestamp, int Quota, int Day) : IGameEvent;

    public sealed record KOLeaderboard(DateTime Timestamp, int SafePlacement, List<KnockoutLeaderboardEntry> Entries) : IGameEvent;
}
