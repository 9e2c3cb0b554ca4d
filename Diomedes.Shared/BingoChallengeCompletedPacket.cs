/*
 * Announces which crew completed which challenge as two bytes after the packet ID: challenge
 * first, crew second.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class BingoChallengeCompletedPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(12441);
    public required byte ChallengeID { get; init; }
    public required byte CrewID { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static BingoChallengeCompletedPacket AthenaReadFrom(BinaryReader reader)
    {
        // The read order matches AthenaWriteTo. Both fields are bytes, so swapping the order on
        // either side would not throw; it would silently exchange the two IDs.
        byte id = reader.ReadByte();
        byte crewId = reader.ReadByte();

        return new BingoChallengeCompletedPacket()
        {
            ChallengeID = id,
            CrewID = crewId
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(ChallengeID);
        writer.Write(CrewID);
    }
}
