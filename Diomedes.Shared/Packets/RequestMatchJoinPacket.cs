/*
 * Client request to join the match with the given MatchID. Send writes the packet ID and then the
 * match ID into a buffer rented from the connection, and sends only the bytes written.
 * AthenaReadFrom reads just the match ID, so the packet ID must already have been read from the
 * stream.
 */
using Athena;
using System.IO;
using System.Text;

namespace Diomedes.Shared.Packets
{
    public class RequestMatchJoinPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(13797);

        public required int MatchID { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            // ID converts implicitly to ushort, so it takes the first 2 bytes.
            writer.Write(ID);
            AthenaWriteTo(writer);
            // The stream position gives the written size: 2 bytes of ID plus 4 of MatchID makes 6.
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static RequestMatchJoinPacket AthenaReadFrom(BinaryReader reader)
        {
            var matchID = reader.ReadInt32();

            return new RequestMatchJoinPacket()
            {
                MatchID = matchID
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(MatchID);
        }
    }
}
