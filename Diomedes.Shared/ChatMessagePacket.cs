/*
 * Wraps one ChatMessage: Send writes the packet ID and then hands the body to ChatMessage's own
 * writer, and AthenaReadFrom hands parsing to its reader.
 */
using Athena;
using Diomedes.Shared.Data.Chat;
using System.Text;

namespace Diomedes.Shared;

public class ChatMessagePacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(45062);

    public ChatMessage Message { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static ChatMessagePacket AthenaReadFrom(BinaryReader reader)
    {
        // Only the message body is read here, so the reader must already be positioned just past
        // the packet ID.
        var message = ChatMessage.AthenaReadFrom(reader);

        return new ChatMessagePacket
        {
            Message = message
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        Message.AthenaWriteTo(writer);
    }
}
