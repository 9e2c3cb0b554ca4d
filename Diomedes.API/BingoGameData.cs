/*
 * Pairs a bingo board with an optional winning crew as game-mode data.
 */
namespace Diomedes.API;

using System.Text.Json;

public sealed record BingoGameData(BingoBoard Board, CrewID? WinningCrew) : IGameModeData
{
}
