/*
 * Announces a match's new state. After the packet ID, the MatchState is written as one byte and
 * cast back to the enum when read.
 */
using Athena;
using Diomedes.Shared.Data.Match;
using System.IO;
using System.Text;

namespace Diomedes.Shared
{
    public class UpdateMatchStatePacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(29431);

        public required MatchState NewState { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static UpdateMatchStatePacket AthenaReadFrom(BinaryReader reader)
        {
            // No range check is made: a byte that matches no MatchState member still gives a
            // packet, holding that undefined value.
            var newState = (MatchState)reader.ReadByte();

            return new UpdateMatchStatePacket()
            {
                NewState = newState
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            // The cast keeps only the low byte, so only MatchState values from 0 to 255 survive
            // the round trip unchanged.
            writer.Write((byte)NewState);
        }
    }
}
