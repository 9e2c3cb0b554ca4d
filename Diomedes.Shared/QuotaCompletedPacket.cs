/*
 * Wraps a QuotaResults value: Send writes the packet ID and then QuotaResults' own serialized
 * form, and AthenaReadFrom passes the reader straight to QuotaResults.AthenaReadFrom, so this
 * packet's wire format changes whenever QuotaResults' does.
 */
using Athena;
using Diomedes.Shared.Data;
using System.IO;
using System.Text;

namespace Diomedes.Shared
{
    public class QuotaCompletedPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(56114);

        /// <summary>
        /// Required, so every object initializer must assign Results before Send can serialize it.
        /// </summary>
        public required QuotaResults Results { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static QuotaCompletedPacket AthenaReadFrom(BinaryReader reader)
        {
            var results = QuotaResults.AthenaReadFrom(reader);

            return new QuotaCompletedPacket()
            {
                Results = results
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            Results.AthenaWriteTo(writer);
        }
    }
}
