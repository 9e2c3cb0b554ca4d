/*
 * Sends game settings as a type byte followed by an opaque data blob: a 32-bit length, then the
 * bytes one at a time. The reader refuses lengths over 255, which caps the blob there.
 */
using Athena;
using Diomedes.Shared.GameMode.GameSettings;
using System.Text;

namespace Diomedes.Shared;

public class NewGameSettingsPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(34211);

    public required GameSettingsType Type { get; init; }
    public byte[] Data { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static NewGameSettingsPacket AthenaReadFrom(BinaryReader reader)
    {
        // The cast is not range-checked, so any byte becomes a GameSettingsType even if no member
        // matches it.
        var type = (GameSettingsType)reader.ReadByte();
        int dataLength = reader.ReadInt32();
        if (dataLength > byte.MaxValue)
        {
            throw new AthenaSerializationException($"Data has a length of {dataLength} exceeding the max {byte.MaxValue}");
        }

        byte[] data = new byte[dataLength];
        for (int i = 0; i < dataLength; i++)
            data[i] = reader.ReadByte();

        return new NewGameSettingsPacket()
        {
            Type = type,
            Data = data
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write((byte)Type);
        // Data must be set before sending, since a null array throws here. A 300-byte array is
        // written out, but the reader then throws on its length.
        writer.Write(Data.Length);
        foreach (byte b in Data)
            writer.Write(b);
    }
}
