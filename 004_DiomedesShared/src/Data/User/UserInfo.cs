using Serilog;
using System;

namespace Diomedes.Shared.Data.User;

/*
 * diomedes-user-info
 */
[Athena.PacketSerializable]
public partial class UserInfo
{
    public string Username { get; init; } = string.Empty;
    public Guid UUID { get; init; }
    public ulong SteamId { get; init; } // SteamID64
    public string DiscordID { get; init; }

    public override int GetHashCode() => UUID.GetHashCode();

    public override string ToString() => $"{Username} ({UUID}) ({SteamId})";
}
