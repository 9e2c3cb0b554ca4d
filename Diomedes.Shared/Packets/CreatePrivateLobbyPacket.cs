/*
 * Carries one GameModeType as the entire payload, narrowed to a single byte on write and cast back
 * from that byte on read.
 */
using Athena;
using Diomedes.Shared.GameMode.GameSettings;
using System.IO;
using System.Text;

namespace Diomedes.Shared.Packets
{
    public class CreatePrivateLobbyPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(45761);

        public required GameModeType GameMode { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static CreatePrivateLobbyPacket AthenaReadFrom(BinaryReader reader)
        {
            // The cast does not check that the byte names a defined GameModeType member, so an
            // unknown value arrives as an undefined enum value rather than an error.
            var gameMode = (GameModeType)reader.ReadByte();

            return new CreatePrivateLobbyPacket()
            {
                GameMode = gameMode
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            // Only one byte is written, so GameModeType values must stay within 0–255 to
            // round-trip.
            writer.Write((byte)this.GameMode);
        }
    }
}
