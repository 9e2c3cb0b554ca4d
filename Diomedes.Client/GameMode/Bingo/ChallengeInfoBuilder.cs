/*
 * Gathers the settings for a ChallengeInfo through chainable calls. The defaults are Medium
 * difficulty, a minimum of one player and no groups.
 */
using Dawn;
using Diomedes.Shared.GameMode.Bingo;

namespace Diomedes.Client.GameMode.Bingo;

public class ChallengeInfoBuilder
{
    private NamespacedKey<ChallengeInfo>           _key;
    private Func<BingoChallenge>                   _factory;
    private ChallengeDifficulty                    _difficulty = ChallengeDifficulty.Medium;
    private int                                    _minPlayers = 1;
    /// <summary>
    /// Build passes this same list object to ChallengeInfo, so adding a group after Build also
    /// changes the built info's Groups.
    /// </summary>
    private List<NamespacedKey<ChallengeGroup>>     _groups = new List<NamespacedKey<ChallengeGroup>>();

    internal ChallengeInfoBuilder(NamespacedKey<ChallengeInfo> key, Func<BingoChallenge> factory)
    {
        _key     = key;
        _factory = factory;
    }

    public ChallengeInfoBuilder WithDifficulty(ChallengeDifficulty difficulty)
    {
        _difficulty = difficulty;
        return this;
    }

    public ChallengeInfoBuilder WithMinPlayers(int minPlayers)
    {
        _minPlayers = minPlayers;
        return this;
    }

    /// <summary>
    /// Keys are not checked for duplicates, so adding the same group twice lists it twice.
    /// </summary>
    public ChallengeInfoBuilder AddToGroup(NamespacedKey<ChallengeGroup> groupKey)
    {
        _groups.Add(groupKey);
        return this;
    }

    /// <summary>
    /// Only the group's TypedKey is recorded.
    /// </summary>
    public ChallengeInfoBuilder AddToGroup(ChallengeGroup group)
    {
        return AddToGroup(group.TypedKey);
    }
    
    internal ChallengeInfo Build()
    {
        return new ChallengeInfo(_key, _factory, _difficulty, _minPlayers, _groups);
    }
}
