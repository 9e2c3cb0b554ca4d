/*
 * Stages of a match, from lobby to in game, as a byte.
 */
namespace Diomedes.Shared.Data.Match;

public enum MatchState : byte
{
    Lobby,
    PreMatch,
    InGame
}
