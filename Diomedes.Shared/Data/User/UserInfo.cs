/*
 * Identifies a player by username, GUID, 64-bit Steam ID and optional Discord ID. On the wire it
 * is a length-prefixed UTF-16 username, 16 GUID bytes and an 8-byte Steam ID, then a presence flag
 * followed by the Discord ID only when one is set.
 */
using System.Text;
using Athena;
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

    /// <summary>
    /// Only the GUID feeds the hash, so users that differ just in name or Steam ID hash alike.
    /// </summary>
    public override int GetHashCode() => UUID.GetHashCode();

    public override string ToString() => $"{Username} ({UUID}) ({SteamId})";

    public static UserInfo AthenaReadFrom(BinaryReader reader)
    {
        string username;
        {
            var length = reader.ReadInt32();

            // The 255 cap counts UTF-16 bytes, which limits a username to 127 characters.
            if (length >= 256)
                throw new AthenaSerializationException($"Username has a length of {length} exceeding the max 255");

            username = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
        }

        var uuid = new Guid(reader.ReadBytes(16));
        var steamId = reader.ReadUInt64();

        string? discordID = null;
        // The leading bool keeps null apart from empty: null reads back as null, while an empty
        // string comes with the flag set and a zero length.
        if (reader.ReadBoolean())
        {
            var length = reader.ReadInt32();

            if (length >= 256)
                throw new AthenaSerializationException($"DiscordID has a length of {length} exceeding the max 255");

            discordID = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
        }

        return new UserInfo
        {
            Username = username,
            UUID = uuid,
            SteamId = steamId,
            DiscordID = discordID
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        var usernameBytes = Encoding.Unicode.GetBytes(Username);
        writer.Write(usernameBytes.Length);
        writer.Write(usernameBytes);

        writer.Write(UUID.ToByteArray());
        writer.Write(SteamId);

        // The flag must come before the string, because the reader checks it before reading any
        // length.
        writer.Write(DiscordID is not null);
        if (DiscordID is not null)
        {
            var discordIDBytes = Encoding.Unicode.GetBytes(DiscordID);
            writer.Write(discordIDBytes.Length);
            writer.Write(discordIDBytes);
        }
    }
}
