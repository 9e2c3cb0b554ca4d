/*
 * Models a bingo board as a jagged grid of challenge keys, plus a crew's challenge-completion
 * event.
 */
using System;

namespace Diomedes.API
{
    public sealed record BingoBoard(BingoSquare[][] Squares);
    public sealed record BingoSquare(DiomedesKey ChallengeKey);
    public sealed record BingoChallengeCompleted(DateTime Timestamp, CrewID CrewID, DiomedesKey ChallengeKey) : IGameEvent;
}
