/*
 * Match models of the stats API. The JsonDerivedType attributes let System.Text.Json write and
 * read each concrete event or game-mode data type through its interface, tagged with the given
 * discriminator string.
 */
namespace Diomedes.API;

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>Marks an event that happened in a match.</summary>
[JsonDerivedType(typeof(BingoChallengeCompleted), "bingoChallengeCompleted")]
[JsonDerivedType(typeof(RaceQuotaCompleted), "raceQuotaCompleted")]
[JsonDerivedType(typeof(DayCompleted), "dayCompleted")]
[JsonDerivedType(typeof(KOQuotaGenerated), "koQuotaGenerated")]
[JsonDerivedType(typeof(KOStartDay), "koStartDay")]
[JsonDerivedType(typeof(KOLeaderboard), "koLeaderboard")]
public interface IGameEvent;

/// <summary>Marks the data a game mode generated for a match.</summary>
[JsonDerivedType(typeof(KnockoutGameData), "knockout")]
[JsonDerivedType(typeof(RaceGameData), "race")]
[JsonDerivedType(typeof(BingoGameData), "bingo")]
public interface IGameModeData;

public enum MatchType
{
	Knockout,
	Race,
	Bingo
}

public sealed record SimpleUser(Guid UUID, string Username, string DiscordID);

/// <summary>
/// The race mode's generated data is its list of quotas.
/// </summary>
public sealed record RaceGameData(List<QuotaInfo> Quotas) : IGameModeData;
