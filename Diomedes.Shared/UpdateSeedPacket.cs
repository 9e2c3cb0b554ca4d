/*
 * Sends a single Int32 NewSeed as the 4-byte payload after the packet ID; AthenaReadFrom reads it
 * back with no range check, so any int, including negatives, round-trips unchanged.
 */
using Athena;
using System.IO;
using System.Text;

namespace Diomedes.Shared
{
    public class UpdateSeedPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(50772);

        /// <summary>
        /// Required, so the compiler forces each initializer to supply a seed instead of sending 0
        /// by default.
        /// </summary>
        public required int NewSeed { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static UpdateSeedPacket AthenaReadFrom(BinaryReader reader)
        {
            var newSeed = reader.ReadInt32();

            return new UpdateSeedPacket()
            {
                NewSeed = newSeed
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(NewSeed);
        }
    }
}
