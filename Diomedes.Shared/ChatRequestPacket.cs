/*
 * Wraps one ChatRequest: the packet ID comes first, then the request's own encoding. Reading hands
 * the body to ChatRequest.AthenaReadFrom and reads nothing else.
 */
using Athena;
using Diomedes.Shared.Data.Chat;
using System.Text;

namespace Diomedes.Shared;

public class ChatRequestPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(46686);

    public ChatRequest Request { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static ChatRequestPacket AthenaReadFrom(BinaryReader reader)
    {
        // Nothing follows the request, so the packet ends where ChatRequest's encoding ends.
        var request = ChatRequest.AthenaReadFrom(reader);

        return new ChatRequestPacket
        {
            Request = request
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        Request.AthenaWriteTo(writer);
    }
}
