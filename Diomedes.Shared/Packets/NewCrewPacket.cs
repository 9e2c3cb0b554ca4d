/*
 * Wraps a CrewInfo value as a packet: the payload is exactly what CrewInfo's own serializer writes
 * after the packet ID and reads back in AthenaReadFrom.
 */
using Athena;
using Diomedes.Shared.Data.User;
using System.IO;
using System.Text;

namespace Diomedes.Shared.Packets
{
    public class NewCrewPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(46465);

        /// <summary>
        /// Unlike the other wrapped payloads here, CrewInfo is not marked required, so the compiler
        /// does not force an initializer to set it before the packet is sent.
        /// </summary>
        public CrewInfo CrewInfo { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static NewCrewPacket AthenaReadFrom(BinaryReader reader)
        {
            var crewInfo = CrewInfo.AthenaReadFrom(reader);

            return new NewCrewPacket()
            {
                CrewInfo = crewInfo
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            CrewInfo.AthenaWriteTo(writer);
        }
    }
}
