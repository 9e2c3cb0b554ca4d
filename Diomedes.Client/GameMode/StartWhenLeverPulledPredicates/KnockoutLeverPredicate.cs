namespace Diomedes.Client.GameMode.StartWhenLeverPulledPredicates;

/// <summary>
/// In a knockout the days start together: only the match host lands, which starts the day for every crew (StartDayPacket).
/// </summary>
internal class KnockoutLeverPredicate : IMatchLeverPredicate
{
    /// <summary>
    /// Order matters: elimination is reported before waiting. A non-host with quota data is still
    /// refused, because only the host's landing starts everyone's day.
    /// </summary>
    public MatchLeverResult Evaluate(MatchLeverState state)
    {
        // Any state other than InShip, or any match that isn't a knockout, is never blocked here.
        if (state != MatchLeverState.InShip || DiomedesPlugin.CurrentMatch?.GameMode is not ClientKnockoutGame knockout)
            return MatchLeverResult.Allowed;
        if (knockout.IsEliminated())
            return new MatchLeverResult.FailResult("Eliminated");
        if (knockout.QuotaData == null)
            return new MatchLeverResult.FailResult("Waiting for other crews");
        if (!knockout.Match.IsHost)
            return new MatchLeverResult.FailResult("Waiting for the match host");
        return MatchLeverResult.Allowed;
    }
}
