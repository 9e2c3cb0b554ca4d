/*
 * Sends a 32-bit seed after the packet ID, and reading takes back exactly those four bytes.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class GenerateDataRequestPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(21100);

    /// <summary>
    /// Required, so every packet is built with a seed; any int, negatives and 0 included, is sent
    /// unchanged.
    /// </summary>
    public required int Seed { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static GenerateDataRequestPacket AthenaReadFrom(BinaryReader reader)
    {
        int seed = reader.ReadInt32();

        return new GenerateDataRequestPacket()
        {
            Seed = seed,
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(Seed);
    }
}
