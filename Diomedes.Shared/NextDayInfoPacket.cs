/*
 * Carries only its packet ID: AthenaWriteTo writes nothing and AthenaReadFrom returns a new empty
 * packet.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class NextDayInfoPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(6935);

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        // The sent length equals the bytes taken by the ID alone, since nothing else was written.
        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static NextDayInfoPacket AthenaReadFrom(BinaryReader reader)
    {
        return new NextDayInfoPacket();
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
    }
}
