/*
 * Sends a knockout leaderboard followed by the safe placement. The leaderboard's own encoding
 * comes first, then a 32-bit integer, and reading takes them back in that same order.
 */
using Athena;
using Diomedes.Shared.GameMode.Knockout;
using System.Text;

namespace Diomedes.Shared;

public class KnockoutLeaderboardPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(52036);

    public required KnockoutLeaderboard Leaderboard { get; init; }

    /// <summary>
    /// The last place that is considered safe in this round
    /// </summary>
    public required int SafePlacement { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static KnockoutLeaderboardPacket AthenaReadFrom(BinaryReader reader)
    {
        var leaderboard = KnockoutLeaderboard.AthenaReadFrom(reader);
        // This is read only after the leaderboard body is consumed.
        // KnockoutLeaderboard.AthenaReadFrom must therefore read exactly what its writer produced,
        // or this int is taken from the wrong bytes.
        int safePlacement = reader.ReadInt32();

        return new KnockoutLeaderboardPacket()
        {
            Leaderboard = leaderboard,
            SafePlacement = safePlacement
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        Leaderboard.AthenaWriteTo(writer);
        writer.Write(SafePlacement);
    }
}
