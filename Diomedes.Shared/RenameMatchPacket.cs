/*
 * Sends one string, NewName, as an Int32 byte count followed by its UTF-16 bytes, and reads it
 * back with a 255-byte cap.
 */
using Athena;
using System.IO;
using System.Text;

namespace Diomedes.Shared
{
    public class RenameMatchPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(31567);

        /// <summary>
        /// Not marked required; it must be set before Send because Encoding.GetBytes throws
        /// ArgumentNullException on a null string.
        /// </summary>
        public string NewName { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static RenameMatchPacket AthenaReadFrom(BinaryReader reader)
        {
            string newName;
            {
                var length = reader.ReadInt32();

                // Example: "Lobby" is 5 characters, or 10 bytes, and passes; a 128-character name
                // is 256 bytes and throws AthenaSerializationException.
                if (length >= 256)
                {
                    throw new AthenaSerializationException(
                        $"NewName has a length of {length} exceeding the max 255");
                }

                // GetChars decodes the bytes as UTF-16 little-endian, matching the GetBytes call
                // in AthenaWriteTo.
                var chars = Encoding.Unicode.GetChars(
                    reader.ReadBytes(length));

                newName = new string(chars);
            }

            return new RenameMatchPacket()
            {
                NewName = newName
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            var sNewName = Encoding.Unicode.GetBytes(NewName);

            writer.Write(sNewName.Length);
            writer.Write(sNewName);
        }
    }
}
