namespace Diomedes.API;

using System;
using System.Collections.Generic;

/// <summary>Marks an event that happened in a match.</summary>
public interface IGameEvent;

/// <summary>Marks the data a game mode generated for a match.</summary>
public interface IGameModeData;

public enum MatchType
{
	Knockout,
	Race,
	Bingo
}

public sealed record SimpleUser(Guid UUID, string Username, string DiscordID);

public sealed record RaceGameData(List<QuotaInfo> Quotas) : IGameModeData;
