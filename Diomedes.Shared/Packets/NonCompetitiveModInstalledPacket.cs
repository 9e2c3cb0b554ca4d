/*
 * Signals with the packet ID alone: the payload is empty, so Send emits just the ID and
 * AthenaReadFrom returns a new instance without touching the reader.
 */
using Athena;
using System.IO;
using System.Text;

namespace Diomedes.Shared.Packets
{
    public class NonCompetitiveModInstalledPacket : AthenaPacket
    {
        /// <summary>
        /// Send writes this value first, and it is the only content on the wire for this packet.
        /// </summary>
        public static readonly PacketID ID = new PacketID(11);

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static NonCompetitiveModInstalledPacket AthenaReadFrom(BinaryReader reader)
        {

            return new NonCompetitiveModInstalledPacket()
            {
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
        }
    }
}
