/*
 * Carries one chat line over the network as sender, target and text. The hand-written read and
 * write must mirror each other field for field: a length-prefixed UTF-16 sender, one target byte,
 * then a length-prefixed UTF-16 message.
 */
using System.Text;
using Athena;

namespace Diomedes.Shared.Data.Chat;

[Athena.PacketSerializable]
public partial class ChatMessage
{
    public string Sender { get; init; } = string.Empty;
    public ChatTarget Target { get; init; }
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// A null or empty sender is what marks a server message.
    /// </summary>
    public bool IsServerMessage() => string.IsNullOrEmpty(Sender);

    public static ChatMessage AthenaReadFrom(BinaryReader reader)
    {
        string sender;
        {
            var length = reader.ReadInt32();

            // The prefix counts UTF-16 bytes, not characters, so the 255 cap allows at most 127
            // characters; for example "Ann" is sent with a prefix of 6.
            if (length >= 256)
                throw new AthenaSerializationException($"Sender has a length of {length} exceeding the max 255");

            sender = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
        }

        // The writer casts the target to a byte, so it round-trips only for values 0 to 255.
        var target = (ChatTarget)reader.ReadByte();

        string message;
        {
            var length = reader.ReadInt32();

            // a chat message may be longer than other strings, up to what a packet carries
            if (length > ushort.MaxValue)
                throw new AthenaSerializationException($"Message has a length of {length} exceeding the max {ushort.MaxValue}");

            message = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
        }

        return new ChatMessage
        {
            Sender = sender,
            Target = target,
            Message = message
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        var senderBytes = Encoding.Unicode.GetBytes(Sender);
        writer.Write(senderBytes.Length);
        writer.Write(senderBytes);

        writer.Write((byte)Target);

        var messageBytes = Encoding.Unicode.GetBytes(Message);
        writer.Write(messageBytes.Length);
        writer.Write(messageBytes);
    }
}
