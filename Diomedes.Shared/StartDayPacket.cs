/*
 * Defines a payload-free packet: Send writes only its ID, AthenaWriteTo emits nothing and
 * AthenaReadFrom consumes nothing, so the whole message is the ID itself.
 */
using Athena;
using System.IO;
using System.Text;

namespace Diomedes.Shared
{
    public class StartDayPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(47637);


        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        /// <summary>
        /// Each call returns a new empty instance; no field is read because none is written.
        /// </summary>
        public static StartDayPacket AthenaReadFrom(BinaryReader reader)
        {

            return new StartDayPacket()
            {
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
        }
    }
}
