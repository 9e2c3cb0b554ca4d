/*
 * Sends two 32-bit counts after the packet ID, Completed then Alive, and reads them back in that
 * order.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class KnockoutNewCrewsCompletedPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(26018);
    public required int Completed { get; init; }
    public required int Alive { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static KnockoutNewCrewsCompletedPacket AthenaReadFrom(BinaryReader reader)
    {
        // Both fields are ints of the same size, so a mismatched order would not throw; it would
        // swap the values. For example, writing 3 completed and 8 alive would read back as 8 and
        // 3.
        int completed = reader.ReadInt32();
        int alive = reader.ReadInt32();

        return new KnockoutNewCrewsCompletedPacket()
        {
            Completed = completed,
            Alive = alive
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(Completed);
        writer.Write(Alive);
    }
}
