/*
 * Static registries for bingo challenges and challenge groups, shared across the client.
 */
using Dawn;
using Diomedes.Client.GameMode.Bingo;

namespace Diomedes.Client;

public static class DiomedesContent
{
    public static Registry<ChallengeInfo> Challenges { get; } = new();
    public static Registry<ChallengeGroup> ChallengeGroups { get; } = new();
}
