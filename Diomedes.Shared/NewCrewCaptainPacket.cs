/*
 * Announces a crew's new captain: one crew byte, then the captain's Guid as 16 raw bytes, read
 * back in the same order.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class NewCrewCaptainPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(57975);

    /// <summary>
    /// The ID of the crew that gets a new captain
    /// </summary>
    public byte CrewID { get; init; }

    /// <summary>
    /// The new captain
    /// </summary>
    public Guid UUID { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static NewCrewCaptainPacket AthenaReadFrom(BinaryReader reader)
    {
        byte crewID = reader.ReadByte();
        // Guid.ToByteArray and new Guid(byte[]) use the same byte order, so the value round-trips.
        // A short read yields fewer than 16 bytes and the constructor throws.
        var uuid = new Guid(reader.ReadBytes(16));

        return new NewCrewCaptainPacket()
        {
            CrewID = crewID,
            UUID = uuid
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(CrewID);
        writer.Write(UUID.ToByteArray());
    }
}
