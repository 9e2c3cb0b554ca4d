/*
 * Sends a Guid and a crew byte: the payload is the Guid's 16 raw bytes followed by the one-byte
 * CrewID, 17 bytes in all after the packet ID.
 */
using Athena;
using System;
using System.IO;
using System.Text;

namespace Diomedes.Shared
{
    public class PlayerMovedCrewPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(63521);

        public Guid UUID { get; init; }
        public byte CrewID { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static PlayerMovedCrewPacket AthenaReadFrom(BinaryReader reader)
        {
            // Guid.ToByteArray and the Guid(byte[]) constructor use the same byte order, so the
            // value round-trips exactly; if fewer than 16 bytes remain, ReadBytes returns a short
            // array and the constructor throws ArgumentException.
            var uuid = new Guid(reader.ReadBytes(16));
            var crewID = reader.ReadByte();

            return new PlayerMovedCrewPacket()
            {
                UUID = uuid,
                CrewID = crewID
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(UUID.ToByteArray());
            writer.Write(CrewID);
        }
    }
}
