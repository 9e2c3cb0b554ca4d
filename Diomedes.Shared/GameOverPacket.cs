/*
 * Reports a finished game. Each optional results object is preceded by a presence flag, and the
 * bingo winning crew byte always comes last. Reading follows the same order: race flag and body,
 * knockout flag and body, then crew.
 */
using Athena;
using Diomedes.Shared.GameMode.Knockout;
using Diomedes.Shared.GameMode.Race;
using System.Text;

namespace Diomedes.Shared;

public class GameOverPacket : AthenaPacket
{
    public static readonly PacketID ID = new PacketID(51365);

    public RaceGameResults? RaceResults { get; init; }
    public KnockoutGameResults? KnockoutResults { get; init; }
    /// <summary>
    /// Written even when no bingo results apply; left unset it is 0.
    /// </summary>
    public byte BingoWinningCrew { get; init; }

    public override void Send(INetworkConnection conn)
    {
        byte[] buffer = conn.RentBuffer();
        using var ms = new MemoryStream(buffer);
        using var writer = new BinaryWriter(ms, Encoding.UTF8);

        writer.Write(ID);

        AthenaWriteTo(writer);

        conn.SendBuffer(buffer, (int)ms.Position);
    }

    public static GameOverPacket AthenaReadFrom(BinaryReader reader)
    {
        // Each flag is one byte from ReadBoolean. A false flag means the body was never written,
        // so nothing is read for it.
        bool hasRaceResults = reader.ReadBoolean();
        RaceGameResults? raceResults = null;

        if (hasRaceResults)
            raceResults = RaceGameResults.AthenaReadFrom(reader);

        bool hasKnockoutResults = reader.ReadBoolean();
        KnockoutGameResults? knockoutResults = null;

        if (hasKnockoutResults)
            knockoutResults = KnockoutGameResults.AthenaReadFrom(reader);

        byte bingoWinningCrew = reader.ReadByte();

        return new GameOverPacket()
        {
            RaceResults = raceResults,
            KnockoutResults = knockoutResults,
            BingoWinningCrew = bingoWinningCrew
        };
    }

    public void AthenaWriteTo(BinaryWriter writer)
    {
        // Example: race results set and knockout null writes true, the race body, false, then the
        // crew byte.
        writer.Write(RaceResults is not null);

        if (RaceResults is not null)
            RaceResults.AthenaWriteTo(writer);

        writer.Write(KnockoutResults is not null);

        if (KnockoutResults is not null)
            KnockoutResults.AthenaWriteTo(writer);

        writer.Write(BingoWinningCrew);
    }
}
