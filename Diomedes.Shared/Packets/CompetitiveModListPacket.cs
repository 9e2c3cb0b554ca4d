/*
 * Sends a list of mod GUID strings as an Int32 element count followed by each element, every
 * element being an Int32 byte count and its UTF-16 bytes. The reader caps both the element count
 * and each element's byte length at 255 and throws AthenaSerializationException beyond that.
 */
using Athena;
using System.IO;
using System.Text;

namespace Diomedes.Shared.Packets
{
    public class CompetitiveModListPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(23812);

        public required string[] ModGUIDS { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static CompetitiveModListPacket AthenaReadFrom(BinaryReader reader)
        {
            string[] modGuids;
            {
                // The count is checked before the array is allocated, so a corrupt count cannot
                // force a huge allocation; a negative count passes the check but then makes the
                // array creation throw OverflowException.
                var length = reader.ReadInt32();

                if (length >= 256)
                {
                    throw new AthenaSerializationException(
                        $"ModGUIDS has a length of {length} exceeding the max 255");
                }

                modGuids = new string[length];

                for (var i = 0; i < length; i++)
                {
                    // Each element's length is a byte count, not a character count: a 36-character
                    // GUID string encodes to 72 bytes and passes, while any string over 127 UTF-16
                    // code units is rejected.
                    var length0 = reader.ReadInt32();

                    if (length0 >= 256)
                    {
                        throw new AthenaSerializationException(
                            $"element[ModGUIDSRank0] in array ModGUIDS has a length of {length0} exceeding the max 255");
                    }

                    var chars = Encoding.Unicode.GetChars(
                        reader.ReadBytes(length0));

                    modGuids[i] = new string(chars);
                }
            }

            return new CompetitiveModListPacket()
            {
                ModGUIDS = modGuids
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            // Senders must keep to at most 255 entries and 127 UTF-16 code units per entry, the
            // limits AthenaReadFrom enforces on the other side.
            writer.Write(ModGUIDS.Length);

            foreach (var element in ModGUIDS)
            {
                var elementBytes = Encoding.Unicode.GetBytes(element);
                writer.Write(elementBytes.Length);
                writer.Write(elementBytes);
            }
        }
    }
}
