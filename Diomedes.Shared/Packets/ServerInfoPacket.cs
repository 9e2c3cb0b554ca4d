/*
 * Carries the server's ServerInfo in one packet. Send writes the packet ID and then the info body
 * into a buffer rented from the connection, and hands over only the bytes written. AthenaReadFrom
 * reads the body back and expects the caller to have read the ID first, as the conductor's Receive
 * does.
 */
using Athena;
using Diomedes.Shared.Data;
using System.IO;
using System.Text;

namespace Diomedes.Shared.Packets
{
    public class ServerInfoPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(8146);

        public required ServerInfo ServerInfo { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static ServerInfoPacket AthenaReadFrom(BinaryReader reader)
        {
            var serverInfo = ServerInfo.AthenaReadFrom(reader);

            return new ServerInfoPacket()
            {
                ServerInfo = serverInfo
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            ServerInfo.AthenaWriteTo(writer);
        }
    }
}
