/*
 * Names a crew as a single byte following the packet ID, so crew IDs span 0–255.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class DisbandCrewPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(18105);

    /// <summary>
    /// Not required, so a packet built without it sends crew 0.
    /// </summary>
    public byte CrewID { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static DisbandCrewPacket AthenaReadFrom(BinaryReader reader)
    {
        // Reads exactly one byte, matching the single write in AthenaWriteTo.
        var crew = reader.ReadByte();

        return new DisbandCrewPacket()
        {
            CrewID = crew,
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(CrewID);
    }
}
