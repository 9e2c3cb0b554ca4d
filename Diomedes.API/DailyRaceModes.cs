namespace Diomedes.API;

using System;
using System.Collections.Generic;

/// <summary>
/// Represents a summary of the daily race challenge on the server.
/// </summary>
/// <param name="Name">The unique name of this daily challenge.</param>
/// <param name="Date">The date that this daily challenge was generated.</param>
/// <param name="Expires">The date that this daily challenge expires.</param>
/// <param name="TotalClears">How many crews have cleared this challenge.</param>
/// <param name="Quotas">List of quota/seed pairs in this challenge.</param>
/// <remarks>
/// This is used as a list-style API for a quick peek on the day's challenge.
/// the actual challenge content are not provided here, only their current quota.
/// </remarks>
public sealed record DailyRaceChallenge(
	string Name,
	DateTime Date,
	DateTime Expires,
	int TotalClears,
	List<QuotaInfo> Quotas);

/// <summary>
/// Represents a record for a particular crew and the time
/// they took to clear <see cref="Diomedes.API.DailyRaceChallenge.Quotas"/>.
/// </summary>
/// <param name="Date">The date that this crew cleared the daily challenge.</param>
/// <param name="MatchID">The match ID of the challenge that this crew cleared.</param>
/// <param name="Rank">The report's rank relative to the other reports signed
/// by the same date (1 being the first.)</param>
/// <param name="ClearTime">The time it took for this crew to clear the challenge.</param>
/// <param name="Crew">Data about the crew that cleared this challenge.</param>
public sealed record DailyRaceClear(
	DateTime Date,
	int MatchID,
	int Rank,
	TimeSpan ClearTime,
	Crew Crew);

/// <summary>
/// Represents a leaderboard on the diomedes server for a particular
/// daily race challenge in a specific crew size category.
/// </summary>
/// <param name="Date">The date of the mode this leaderboard represents</param>
/// <param name="CrewSize">The crew capacity this leaderboard is for.</param>
/// <param name="Entries">List of DailyRaceClear entries on this leaderboard.</param>
public sealed record DailyRaceLeaderboard(
	DateTime Date,
	int CrewSize,
	List<DailyRaceClear> Entries);
