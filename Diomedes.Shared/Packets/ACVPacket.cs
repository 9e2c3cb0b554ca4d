/*
 * Serializes a packet whose only payload is the byte VID: Send writes the packet ID and then VID
 * into a buffer rented from the connection, and AthenaReadFrom rebuilds it from one byte.
 */
using Athena;
using System.IO;
using System.Text;

namespace Diomedes.Shared.Packets
{
    public class ACVPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(18932);

        public required byte VID { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            // A MemoryStream built on an existing array cannot grow, so writing past the end of
            // the rented buffer throws NotSupportedException instead of reallocating.
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static ACVPacket AthenaReadFrom(BinaryReader reader)
        {
            var vID = reader.ReadByte();

            return new ACVPacket()
            {
                VID = vID
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(VID);
        }
    }
}
