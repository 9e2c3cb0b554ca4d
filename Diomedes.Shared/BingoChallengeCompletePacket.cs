/*
 * Sends a single challenge number as one byte after the packet ID, and reading takes that one byte
 * back, so writer and reader stay in step.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class BingoChallengeCompletePacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(62286);
    public required byte ChallengeID { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static BingoChallengeCompletePacket AthenaReadFrom(BinaryReader reader)
    {
        byte id = reader.ReadByte();

        return new BingoChallengeCompletePacket()
        {
            ChallengeID = id
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        // One byte limits challenge IDs to 0–255.
        writer.Write(ChallengeID);
    }
}
