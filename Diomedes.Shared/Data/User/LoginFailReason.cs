/*
 * Reasons a login can be refused, sent as a byte value.
 */
namespace Diomedes.Shared.Data.User;

public enum LoginFailReason : byte
{
    IsGuest,
    Unlisted,
    DiscordAuthFailed,
    SessionTokenFailure,
    InvalidSteamId,
    BannedUser,
    Internal,
    Full
}
