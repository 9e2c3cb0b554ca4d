namespace Diomedes.Client.GameMode.StartWhenLeverPulledPredicates;

/// <summary>
/// Decides whether the ship's lever may be pulled during a match; a failed result locks the lever and shows its reason.
/// </summary>
internal interface IMatchLeverPredicate
{
    MatchLeverResult Evaluate(MatchLeverState state);
}

internal enum MatchLeverState
{
    InShip,
    NotInShip
}

internal abstract record MatchLeverResult
{
    /// <summary>
    /// A shared Allowed instance. Being a record, any AllowedResult compares equal to it.
    /// </summary>
    public static readonly MatchLeverResult Allowed = new AllowedResult();

    public sealed record AllowedResult : MatchLeverResult;
    /// <summary>
    /// Reason is the text shown when the lever is locked.
    /// </summary>
    public sealed record FailResult(string Reason) : MatchLeverResult;
}
