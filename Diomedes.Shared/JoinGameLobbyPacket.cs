using Athena;
using System.Text;

namespace Diomedes.Shared;

/// <summary>
/// Packet that provides game lobby route and join information
/// </summary>
public class JoinGameLobbyPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(4590);

    /// <summary>
    /// The ID of the lobby to join
    /// </summary>
    public ulong LobbyID { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        // If the rented buffer cannot hold the ID plus eight bytes, writing throws because this
        // stream cannot grow.
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static JoinGameLobbyPacket AthenaReadFrom(BinaryReader reader)
    {
        // Eight bytes, the same layout as the LobbyID in CaptainReadyPacket.
        var id = reader.ReadUInt64();

        return new JoinGameLobbyPacket()
        {
            LobbyID = id
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        writer.Write(LobbyID);
    }
}
