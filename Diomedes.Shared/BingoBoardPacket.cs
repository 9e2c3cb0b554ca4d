/*
 * Carries a BingoBoard: Send writes the packet ID and then the board's own encoding, and
 * AthenaReadFrom rebuilds the board from a reader that already sits past that ID.
 */
using Athena;
using Diomedes.Shared.GameMode.Bingo;
using System.Text;

namespace Diomedes.Shared;

public class BingoBoardPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(37913);
    public required BingoBoard Board { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        // A MemoryStream over the rented array cannot grow, so the ID and payload must fit in that
        // buffer; writing past its end throws NotSupportedException.
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        // Position counts the bytes written so far, so only the used front of the rented buffer is
        // sent.
        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static BingoBoardPacket AthenaReadFrom(BinaryReader reader)
    {
        var board = BingoBoard.AthenaReadFrom(reader);

        return new BingoBoardPacket()
        {
            Board = board
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        Board.AthenaWriteTo(writer);
    }
}
