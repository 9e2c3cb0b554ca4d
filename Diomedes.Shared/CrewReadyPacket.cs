/*
 * A payload-free signal: only the packet ID goes on the wire, and senders share the single
 * Instance because the constructor is private.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class CrewReadyPacket : AthenaPacket
{
    public static readonly CrewReadyPacket Instance = new CrewReadyPacket();

    public static readonly PacketID ID = new PacketID(62038);

    private CrewReadyPacket()
    {
    }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static CrewReadyPacket AthenaReadFrom(BinaryReader reader)
    {
        // Received packets are new objects, not Instance, so compare them by type rather than by
        // reference.
        return new CrewReadyPacket();
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
    }
}
