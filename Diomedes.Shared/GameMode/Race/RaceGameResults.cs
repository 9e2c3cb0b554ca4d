/*
 * Race outcome as a byte array named CrewPlacements, written as an Int32 length followed by one
 * byte per entry. AthenaReadFrom rejects lengths of 256 or more before allocating, and the default
 * empty array writes as a zero length.
 */
using Athena;

namespace Diomedes.Shared.GameMode.Race
{
    [PacketSerializable]
    public class RaceGameResults
    {
        public byte[] CrewPlacements { get; set; } = Array.Empty<byte>();

        public static RaceGameResults AthenaReadFrom(BinaryReader reader)
        {
            var length = reader.ReadInt32();

            if (length >= 256)
                throw new AthenaSerializationException($"CrewPlacements has a length of {length} exceeding the max 255");
            
            var crewPlacements = new byte[length];
            for (var i = 0; i < length; i++)
            {
                crewPlacements[i] = reader.ReadByte();
            }

            return new RaceGameResults {CrewPlacements = crewPlacements};
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(CrewPlacements.Length);
            foreach (var crewPlacement in CrewPlacements)
            {
                writer.Write(crewPlacement);
            }
        }
    }
}
