/*
 * Holds the server's networking protocol version and its Discord client ID. Both travel as
 * length-prefixed UTF-16 strings, version first, and the reader rejects either prefix if it is 256
 * bytes or more.
 */
using System.Text;
using Athena;
using System;

namespace Diomedes.Shared.Data;

[Athena.PacketSerializable]
public partial class ServerInfo
{

    /*
     * Version for the networking protocol (not the client version)
     */
    public string Version { get; init; } = "0.9.1";
    /// <summary>
    /// The empty default is written as a zero prefix with no bytes after it, and it reads back as
    /// empty.
    /// </summary>
    public string DiscordClientID { get; init; } = string.Empty;

    public static ServerInfo AthenaReadFrom(BinaryReader reader)
    {
        string version;
        {
            var length = reader.ReadInt32();

            // The limit is in bytes, not characters: a 5-character version is sent with a prefix
            // of 10, and no string longer than 127 characters is accepted.
            if (length >= 256)
                throw new AthenaSerializationException($"Version has a length of {length} exceeding the max 255");

            version = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
        }

        string discordClientID;
        {
            var length = reader.ReadInt32();

            if (length >= 256)
                throw new AthenaSerializationException($"DiscordClientID has a length of {length} exceeding the max 255");

            discordClientID = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
        }

        return new ServerInfo
        {
            Version = version,
            DiscordClientID = discordClientID
        };
    }

    /// <summary>
    /// The field order here must stay identical to AthenaReadFrom, or the reader takes the ID's
    /// prefix as version bytes.
    /// </summary>
    public void AthenaWriteTo(BinaryWriter writer)
    {
        var versionBytes = Encoding.Unicode.GetBytes(Version);
        writer.Write(versionBytes.Length);
        writer.Write(versionBytes);

        var discordClientIDBytes = Encoding.Unicode.GetBytes(DiscordClientID);
        writer.Write(discordClientIDBytes.Length);
        writer.Write(discordClientIDBytes);
    }
}
