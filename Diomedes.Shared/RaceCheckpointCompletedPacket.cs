/*
 * Sends a fixed 14-byte payload after the packet ID: one byte for the RaceCheckpointType, one for
 * CrewID, then three Int32 values for Quota, Day and Placement, read back in the same order.
 */
using Athena;
using Diomedes.Shared.GameMode.Race;
using System.IO;
using System.Text;

namespace Diomedes.Shared
{
    public class RaceCheckpointCompletedPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(904);

        public required RaceCheckpointType Type { get; init; }
        public required byte CrewID { get; init; }
        /// <summary>
        /// Unlike Type and CrewID, these three are optional and settable, so they default to 0 when
        /// omitted and can still be changed after construction, before Send.
        /// </summary>
        public int Quota { get; set; }
        public int Day { get; set; }
        public int Placement { get; set; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static RaceCheckpointCompletedPacket AthenaReadFrom(BinaryReader reader)
        {
            // The byte is cast without checking that it names a defined RaceCheckpointType.
            var type = (RaceCheckpointType)reader.ReadByte();
            var crewID = reader.ReadByte();
            var quota = reader.ReadInt32();
            var day = reader.ReadInt32();
            var placement = reader.ReadInt32();

            return new RaceCheckpointCompletedPacket()
            {
                Type = type,
                CrewID = crewID,
                Quota = quota,
                Day = day,
                Placement = placement
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            // Writing Type as a byte means only values 0–255 survive the round trip.
            writer.Write((byte)Type);
            writer.Write(CrewID);
            writer.Write(Quota);
            writer.Write(Day);
            writer.Write(Placement);
        }
    }
}
