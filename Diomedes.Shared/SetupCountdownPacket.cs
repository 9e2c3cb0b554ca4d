/*
 * Carries a single Int32 Seconds as a 4-byte little-endian payload after the packet ID, written by
 * BinaryWriter and read back by BinaryReader.
 */
using Athena;
using System.IO;
using System.Text;

namespace Diomedes.Shared
{
    public class SetupCountdownPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(27336);

        /// <summary>
        /// Required, so each initializer must supply a count rather than defaulting to 0.
        /// </summary>
        public required int Seconds { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static SetupCountdownPacket AthenaReadFrom(BinaryReader reader)
        {
            // The value is passed through with no range check, so zero or negative seconds arrive
            // exactly as sent.
            var seconds = reader.ReadInt32();

            return new SetupCountdownPacket()
            {
                Seconds = seconds
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(Seconds);
        }
    }
}
