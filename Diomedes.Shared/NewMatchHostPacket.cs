/*
 * Names a player by Guid, sent as 16 raw bytes after the packet ID.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class NewMatchHostPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(31614);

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

    public static NewMatchHostPacket AthenaReadFrom(BinaryReader reader)
    {
        // Exactly 16 bytes are needed. If fewer remain, ReadBytes returns a shorter array and the
        // Guid constructor throws ArgumentException.
        var uuid = new Guid(reader.ReadBytes(16));

        return new NewMatchHostPacket()
        {
            UUID = uuid
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(UUID.ToByteArray());
    }
}
