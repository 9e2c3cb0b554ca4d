/*
 * Why a match join failed, sent as a byte; the menu shows a message for each reason.
 */
namespace Diomedes.Shared.Data.Match;

public enum LobbyJoinFailReason : byte
{
    NOT_FOUND,
    TIMEOUT
}
