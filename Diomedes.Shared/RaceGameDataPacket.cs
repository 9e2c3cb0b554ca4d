/*
 * Wraps a RaceGameData value, delegating the entire payload to RaceGameData's own AthenaWriteTo
 * and AthenaReadFrom, so the reader must sit just after the packet ID when AthenaReadFrom is
 * called.
 */
using Athena;
using Diomedes.Shared.GameMode.Race;
using System.IO;
using System.Text;

namespace Diomedes.Shared
{
    public class RaceGameDataPacket : AthenaPacket
    {
        public static readonly PacketID ID = new PacketID(64736);

        public required RaceGameData GameData { get; init; }

        public override void Send(INetworkConnection conn)
        {
            var buffer = conn.RentBuffer();
            using var stream = new MemoryStream(buffer);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(ID);
            AthenaWriteTo(writer);
            conn.SendBuffer(buffer, (int)stream.Position);
        }

        public static RaceGameDataPacket AthenaReadFrom(BinaryReader reader)
        {
            // Nothing here records the payload length, so RaceGameData.AthenaReadFrom alone
            // decides how many bytes are consumed.
            var gameData = RaceGameData.AthenaReadFrom(reader);

            return new RaceGameDataPacket()
            {
                GameData = gameData
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            GameData.AthenaWriteTo(writer);
        }
    }
}
