/*
 * Race checkpoint kinds: a day, a quota or the game, as a byte.
 */
namespace Diomedes.Shared.GameMode.Race;

public enum RaceCheckpointType : byte
{
    Day,
    Quota,
    Game
}
