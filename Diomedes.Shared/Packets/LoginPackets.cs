/*
 * Serializes the login exchange packets. LoginDiscordPacket, LoginGuestPacket and
 * LoginSessionPacket implement ILoginPacket and share one layout: an Int32 byte-length-prefixed
 * UTF-16 string, then the UInt64 SteamID, then the Int32 GameVersion. LoginSuccessPacket carries a
 * UserInfo followed by a session token string in the same string format, and LoginFailPacket
 * carries one LoginFailReason byte. In every type AthenaReadFrom must consume fields in exactly
 * the order AthenaWriteTo emits them, because nothing in the payload marks where one field ends
 * and the next begins.
 */
using Athena;
using Diomedes.Shared.Data.User;
using System.IO;
using System.Text;

namespace Diomedes.Shared.Packets
{
    public class LoginDiscordPacket : AthenaPacket, ILoginPacket
    {
        public static readonly PacketID ID = new PacketID(39250);

        public required string AuthCode { get; init; }
        /// <summary>
        /// SteamID and GameVersion are not required, so an initializer that omits them sends 0 for
        /// each.
        /// </summary>
        public ulong SteamID { get; init; }
        public int GameVersion { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static LoginDiscordPacket AthenaReadFrom(BinaryReader reader)
        {
            string authCode;
            {
                // The prefix counts bytes, so refusing 256 and above caps AuthCode at 255 bytes,
                // which is at most 127 UTF-16 code units; a negative count passes this check and
                // is left to ReadBytes, which throws ArgumentOutOfRangeException.
                var length = reader.ReadInt32();

                if (length >= 256)
                {
                    throw new AthenaSerializationException(
                        $"AuthCode has a length of {length} exceeding the max 255");
                }

                // ReadBytes returns a shorter array if the stream ends early, so a truncated
                // packet yields a shortened string here and the following ReadUInt64 is what
                // throws EndOfStreamException.
                var chars = Encoding.Unicode.GetChars(
                    reader.ReadBytes(length));

                authCode = new string(chars);
            }
            // These fixed-width reads follow the string bytes directly, so a wrong length prefix
            // shifts them and corrupts SteamID and GameVersion.
            var steamID = reader.ReadUInt64();
            var gameVersion = reader.ReadInt32();

            return new LoginDiscordPacket()
            {
                AuthCode = authCode,
                SteamID = steamID,
                GameVersion = gameVersion
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            // Worked example: AuthCode "abc" encodes to 6 bytes, so the payload after the ID is 4
            // (length) + 6 + 8 (SteamID) + 4 (GameVersion) = 22 bytes.
            var sAuthCode = Encoding.Unicode.GetBytes(AuthCode);

            writer.Write(sAuthCode.Length);
            writer.Write(sAuthCode);
            writer.Write(SteamID);
            writer.Write(GameVersion);
        }
    }

    /// <summary>
    /// Same layout as LoginDiscordPacket with PreferredUsername in the string slot, so on the wire
    /// the two differ only by packet ID.
    /// </summary>
    public class LoginGuestPacket : AthenaPacket, ILoginPacket
    {
        public static readonly PacketID ID = new PacketID(48033);

        public required string PreferredUsername { get; init; }

        public ulong SteamID { get; init; }
        public int GameVersion { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static LoginGuestPacket AthenaReadFrom(BinaryReader reader)
        {
            string preferredUsername;
            {
                var length = reader.ReadInt32();

                // The same 255-byte limit applies: a 127-character username is 254 bytes and
                // passes, while a 128-character one is 256 bytes and is rejected.
                if (length >= 256)
                {
                    throw new AthenaSerializationException(
                        $"PreferredUsername has a length of {length} exceeding the max 255");
                }

                var chars = Encoding.Unicode.GetChars(
                    reader.ReadBytes(length));

                preferredUsername = new string(chars);
            }


            var steamID = reader.ReadUInt64();
            var gameVersion = reader.ReadInt32();

            return new LoginGuestPacket()
            {
                PreferredUsername = preferredUsername,
                SteamID = steamID,
                GameVersion = gameVersion
            };


        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            var sPreferredUsername = Encoding.Unicode.GetBytes(PreferredUsername);

            writer.Write(sPreferredUsername.Length);
            writer.Write(sPreferredUsername);
            writer.Write(SteamID);
            writer.Write(GameVersion);
        }
    }

    /// <summary>
    /// Third user of the shared login layout, carrying SessionToken in the string slot; a token
    /// must stay within 127 UTF-16 code units to pass the reader's check.
    /// </summary>
    public class LoginSessionPacket : AthenaPacket, ILoginPacket
    {
        public static readonly PacketID ID = new PacketID(41558);

        public required string SessionToken { get; init; }

        public ulong SteamID { get; init; }
        public int GameVersion { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static LoginSessionPacket AthenaReadFrom(BinaryReader reader)
        {
            string sessionToken;
            {
                var length = reader.ReadInt32();

                if (length >= 256)
                {
                    throw new AthenaSerializationException(
                        $"SessionToken has a length of {length} exceeding the max 255");
                }

                var chars = Encoding.Unicode.GetChars(
                    reader.ReadBytes(length));

                sessionToken = new string(chars);
            }

            var steamID = reader.ReadUInt64();
            var gameVersion = reader.ReadInt32();

            return new LoginSessionPacket()
            {
                SessionToken = sessionToken,
                SteamID = steamID,
                GameVersion = gameVersion
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            var sSessionToken = Encoding.Unicode.GetBytes(SessionToken);

            writer.Write(sSessionToken.Length);
            writer.Write(sSessionToken);
            writer.Write(SteamID);
            writer.Write(GameVersion);
        }
    }

    /// <summary>
    /// The payload begins with UserInfo, whose own serializer decides how many bytes it takes; the
    /// session-token length prefix is read only after it, so UserInfo must read back exactly what
    /// it writes.
    /// </summary>
    public class LoginSuccessPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(10418);

        public required UserInfo UserInfo { get; init; }
        public required string SessionToken { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static LoginSuccessPacket AthenaReadFrom(BinaryReader reader)
        {
            var userInfo = UserInfo.AthenaReadFrom(reader);
            string sessionToken;
            {
                var length = reader.ReadInt32();

                if (length >= 256)
                {
                    throw new AthenaSerializationException(
                        $"SessionToken has a length of {length} exceeding the max 255");
                }

                var chars = Encoding.Unicode.GetChars(
                    reader.ReadBytes(length));

                sessionToken = new string(chars);
            }

            return new LoginSuccessPacket()
            {
                UserInfo = userInfo,
                SessionToken = sessionToken
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            // UserInfo goes first to match the order AthenaReadFrom reads the two fields.
            UserInfo.AthenaWriteTo(writer);
            var sSessionToken = Encoding.Unicode.GetBytes(SessionToken);

            writer.Write(sSessionToken.Length);
            writer.Write(sSessionToken);
        }
    }

    public class LoginFailPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(6336);

        /// <summary>
        /// Reason is not required, so an instance built without it sends the enum's zero value.
        /// </summary>
        public LoginFailReason Reason { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static LoginFailPacket AthenaReadFrom(BinaryReader reader)
        {
            // Any byte is cast without checking that it names a defined LoginFailReason.
            var reason = (LoginFailReason)reader.ReadByte();

            return new LoginFailPacket()
            {
                Reason = reason
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            // Only one byte is written, so Reason values must fit in 0–255 to round-trip.
            writer.Write((byte)Reason);
        }
    }
}
