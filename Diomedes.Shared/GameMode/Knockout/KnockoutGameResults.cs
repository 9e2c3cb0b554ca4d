/*
 * Result of a knockout game, holding only the winning crew's one-byte ID, which is written and
 * read as a single byte.
 */
using Athena;

namespace Diomedes.Shared.GameMode.Knockout
{
    [PacketSerializable]
    public class KnockoutGameResults
    {
        public byte WinningCrew { get; set; }

        public static KnockoutGameResults AthenaReadFrom(BinaryReader reader)
        {
            var winningCrew = reader.ReadByte();

            return new KnockoutGameResults
            {
                WinningCrew = winningCrew
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(WinningCrew);
        }
    }
}
