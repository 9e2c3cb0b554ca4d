/*
 * When race completions are broadcast: every time, or on a new best for the crew or for the match.
 */
namespace Diomedes.Shared.GameMode.Race;

public enum CompletionBroadcastMode : byte
{
    Everytime,
    CrewNewHighest,
    MatchNewHighest
}
