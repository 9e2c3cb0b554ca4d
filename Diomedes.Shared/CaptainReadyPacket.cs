/*
 * Sends a lobby ID as an 8-byte unsigned integer after the packet ID and reads it back the same
 * way.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class CaptainReadyPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(49677);
    public required ulong LobbyID { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static CaptainReadyPacket AthenaReadFrom(BinaryReader reader)
    {
        // BinaryWriter and BinaryReader both use little-endian order, so the 64-bit ID round-trips
        // between machines.
        var id = reader.ReadUInt64();

        return new CaptainReadyPacket()
        {
            LobbyID = id
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(LobbyID);
    }
}
