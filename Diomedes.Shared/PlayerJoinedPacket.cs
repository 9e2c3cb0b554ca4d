/*
 * Announces a joined player: the UserInfo encoding comes first, then a crew byte, and reading
 * follows that order.
 */
using Athena;
using Diomedes.Shared.Data.User;
using System.Text;

namespace Diomedes.Shared;

public class PlayerJoinedPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(15260);

    public UserInfo UserInfo { get; init; }

    /// <summary>
    /// The ID of the crew the user is on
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

    public static PlayerJoinedPacket AthenaReadFrom(BinaryReader reader)
    {
        var userInfo = UserInfo.AthenaReadFrom(reader);
        // This byte is read only after UserInfo.AthenaReadFrom returns. That method must consume
        // exactly the bytes its writer emitted, or the crew ID comes from the wrong position.
        byte crewId = reader.ReadByte();

        return new PlayerJoinedPacket()
        {
            UserInfo = userInfo,
            CrewID = crewId
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        UserInfo.AthenaWriteTo(writer);
        writer.Write(CrewID);
    }
}
