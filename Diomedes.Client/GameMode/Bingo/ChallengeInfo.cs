/*
 * Holds the fixed description of one bingo challenge: its key, difficulty, minimum player count,
 * group keys and the factory that creates a fresh BingoChallenge. Instances come from
 * ChallengeInfoBuilder.Build through the internal constructor.
 */
using Dawn;
using Diomedes.Shared.GameMode.Bingo;

namespace Diomedes.Client.GameMode.Bingo;

public class ChallengeInfo : INamespaced<ChallengeInfo>
{
    internal ChallengeInfo(NamespacedKey<ChallengeInfo> typedKey, Func<BingoChallenge> factory, ChallengeDifficulty difficulty, int minPlayers, List<NamespacedKey<ChallengeGroup>> groups)
    {
        TypedKey = typedKey;
        Factory = factory;
        Difficulty = difficulty;
        MinPlayers = minPlayers;
        // The group list is stored as given and is not copied.
        Groups = groups;
    }

    public NamespacedKey<ChallengeInfo> TypedKey { get; }

    public NamespacedKey Key => TypedKey;

    public ChallengeDifficulty Difficulty { get; }

    public int MinPlayers { get; }

    internal Func<BingoChallenge> Factory { get; set; }

    public ICollection<NamespacedKey<ChallengeGroup>> Groups { get; }
}
