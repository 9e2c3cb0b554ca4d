/*
 * Sends a text message as a 32-bit byte count followed by UTF-16 bytes. On read, counts above 255
 * are rejected before any text bytes are taken.
 */
using Athena;
using System.Text;

namespace Diomedes.Shared;

public class ForceMatchLeavePacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(38718);

    /// <summary>
    /// The message to show to the user when they are placed 
    /// back in the lobby (ex. player is removed/gets kicked, host left)
    /// </summary>
    public required string Message { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static ForceMatchLeavePacket AthenaReadFrom(BinaryReader reader)
    {
        // The count is in bytes, not characters. UTF-16 uses two bytes per basic-plane character,
        // so a 127-character message (254 bytes) passes, while 128 characters (256 bytes) throws.
        int length = reader.ReadInt32();
        if (length > byte.MaxValue)
            throw new AthenaSerializationException($"Message has a length of {length} exceeding the max {byte.MaxValue}");
        string message = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));

        return new ForceMatchLeavePacket
        {
            Message = message
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        // Encoded by hand with Encoding.Unicode rather than through the writer's UTF-8 string
        // support, so the reader must decode with the same encoding.
        byte[] bytes = Encoding.Unicode.GetBytes(Message);
        writer.Write(bytes.Length);
        writer.Write(bytes);
    }
}
