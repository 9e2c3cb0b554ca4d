using System.Text;
using Athena;

namespace Diomedes.Shared.Data.Chat;

/// <summary>
/// A message a client asks the server to send to the <see cref="Target"/> channel.
/// </summary>
[Athena.PacketSerializable]
public partial class ChatRequest
{
    public ChatTarget Target { get; init; }
    public string Message { get; init; } = string.Empty;

    public static ChatRequest AthenaReadFrom(BinaryReader reader)
    {
        var target = (ChatTarget)reader.ReadByte();

        string message;
        {
            // Length counts UTF-16 bytes, not characters, so the 65535 cap allows at most 32767
            // characters.
            var length = reader.ReadInt32();

            // a chat message may be longer than other strings, up to what a packet carries
            if (length > ushort.MaxValue)
                throw new AthenaSerializationException($"Message has a length of {length} exceeding the max {ushort.MaxValue}");

            // Encoding.Unicode is UTF-16 little-endian; "hi" arrives as a length of 4 followed by
            // 4 bytes.
            message = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
        }

        return new ChatRequest
        {
            Target = target,
            Message = message
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write((byte)Target);

        var messageBytes = Encoding.Unicode.GetBytes(Message);
        // The byte count must come before the bytes, because the reader sizes its read from it.
        writer.Write(messageBytes.Length);
        writer.Write(messageBytes);
    }
}
