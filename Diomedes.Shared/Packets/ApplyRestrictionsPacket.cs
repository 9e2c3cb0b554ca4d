/*
 * Wraps a ClientRestrictions value: the payload is whatever ClientRestrictions.AthenaWriteTo emits
 * after the packet ID, and AthenaReadFrom hands the reader straight back to
 * ClientRestrictions.AthenaReadFrom.
 */
using Athena;
using System.IO;
using System.Text;

namespace Diomedes.Shared.Packets
{
    public class ApplyRestrictionsPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(44346);

        public required ClientRestrictions Restrictions { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            // stream.Position counts the ID and payload bytes written, so SendBuffer sends only
            // that prefix of the rented buffer.
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        /// <summary>
        /// Reading starts at the payload, so the caller must already have consumed the packet ID
        /// that Send writes first.
        /// </summary>
        public static ApplyRestrictionsPacket AthenaReadFrom(BinaryReader reader)
        {
            var restrictions = ClientRestrictions.AthenaReadFrom(reader);

            return new ApplyRestrictionsPacket()
            {
                Restrictions = restrictions
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            Restrictions.AthenaWriteTo(writer);
        }
    }
}
