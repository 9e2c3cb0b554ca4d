/*
 * Difficulty levels a bingo challenge can have.
 */
namespace Diomedes.Client.GameMode.Bingo;

public enum ChallengeDifficulty
{
    Easy,
    Medium,
    Hard
}
