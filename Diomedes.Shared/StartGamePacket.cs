/*
 * Sends nothing beyond the packet ID; the empty AthenaWriteTo and AthenaReadFrom leave the writer
 * and reader positions unchanged, so a message of this type is exactly the ID's bytes.
 */
using Athena;
using System.IO;
using System.Text;

namespace Diomedes.Shared
{
    public class StartGamePacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(2604);


        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            // The length sent is the size of the ID alone, since no payload bytes follow it.
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static StartGamePacket AthenaReadFrom(BinaryReader reader)
        {

            return new StartGamePacket()
            {
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
        }
    }
}
