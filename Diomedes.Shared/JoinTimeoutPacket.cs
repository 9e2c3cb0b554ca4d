/*
 * Carries no payload: Send writes only the packet ID, and reading returns a new empty packet
 * without consuming any bytes.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class JoinTimeoutPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(19189);

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static JoinTimeoutPacket AthenaReadFrom(BinaryReader reader)
    {
        return new JoinTimeoutPacket();
    }

    /// <summary>
    /// Writes nothing, so the frame is just the packet ID and the ID alone identifies the event.
    /// </summary>
    public void AthenaWriteTo(BinaryWriter writer)
    {
    }
}
