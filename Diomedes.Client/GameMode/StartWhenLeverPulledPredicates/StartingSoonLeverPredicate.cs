using Diomedes.Shared.Data.Match;

namespace Diomedes.Client.GameMode.StartWhenLeverPulledPredicates;

/// <summary>
/// The ship can't land before the match is in game.
/// </summary>
internal class StartingSoonLeverPredicate : IMatchLeverPredicate
{
    public MatchLeverResult Evaluate(MatchLeverState state)
    {
        // With no current match the comparison is null against InGame, which counts as unequal, so
        // landing is refused then as well.
        if (state == MatchLeverState.InShip && DiomedesPlugin.CurrentMatch?.CurrentState != MatchState.InGame)
            return new MatchLeverResult.FailResult("Starting soon");
        return MatchLeverResult.Allowed;
    }
}
