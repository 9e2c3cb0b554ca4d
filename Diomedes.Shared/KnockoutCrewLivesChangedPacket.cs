/*
 * Reports a crew's lives: one crew byte followed by a 32-bit signed lives value, read back in that
 * order.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class KnockoutCrewLivesChangedPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(40083);
    public required byte CrewID { get; init; }
    /// <summary>
    /// Written as four bytes, so negative values and values above 255 survive the trip unchanged.
    /// </summary>
    public required int NewLives { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static KnockoutCrewLivesChangedPacket AthenaReadFrom(BinaryReader reader)
    {
        byte crewId = reader.ReadByte();
        // Must come after the crew byte; reading the int first would misalign both fields.
        int newLives = reader.ReadInt32();

        return new KnockoutCrewLivesChangedPacket()
        {
            CrewID = crewId,
            NewLives = newLives
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(CrewID);
        writer.Write(NewLives);
    }
}
