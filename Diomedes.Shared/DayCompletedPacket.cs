/*
 * Carries one day's DayResults after the packet ID. Both directions hand the body to DayResults'
 * own read and write methods, so the byte layout is defined there.
 */
using Athena;
using Diomedes.Shared.Data;
using System.Text;

namespace Diomedes.Shared;

public class DayCompletedPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(60654);
    public required DayResults Results { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static DayCompletedPacket AthenaReadFrom(BinaryReader reader)
    {
        // Nothing here reads or checks the packet ID, so the reader must already sit just past it.
        var results = DayResults.AthenaReadFrom(reader);

        return new DayCompletedPacket()
        {
            Results = results
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        Results.AthenaWriteTo(writer);
    }
}
