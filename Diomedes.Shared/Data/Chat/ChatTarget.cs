/*
 * The channels a chat message can go to, sent as one byte.
 */
namespace Diomedes.Shared.Data.Chat;

public enum ChatTarget : byte
{
    Match,
    Crew,
    Global
}
