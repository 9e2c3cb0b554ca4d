namespace Diomedes.Shared.GameMode.Knockout;

/// <summary>
/// What happens to the middle crew when an odd number of crews is alive.
/// </summary>
public enum KnockoutOddStratergy : byte
{
    /// <summary>
    /// Sent as one byte; MiddleCrewSafe is 0.
    /// </summary>
    MiddleCrewSafe,
    MiddleCrewLosesLife
}
