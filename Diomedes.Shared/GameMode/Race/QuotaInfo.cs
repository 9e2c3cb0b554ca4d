/*
 * One quota's sequence of days, written as an Int32 count followed by each DayInfo; reading
 * rejects counts of 256 or more. DebugLog writes one Serilog information line per day with its
 * zero-based index, moon, weather and seed.
 */
using Athena;
using Serilog;

namespace Diomedes.Shared.GameMode.Race
{
    [PacketSerializable]
    public class QuotaInfo
    {
        /// <summary>
        /// Init-only and empty by default, so a QuotaInfo built without days writes just a zero
        /// count.
        /// </summary>
        public DayInfo[] Days { get; init; } = Array.Empty<DayInfo>();

        public void DebugLog(ILogger logger)
        {
            for (var i = 0; i < Days.Length; i++)
            {
                var day = Days[i];
                logger.Information("\tDay {Day}: {Moon} ({Weather}); Seed = {Seed}", i, day.MoonKey, day.WeatherKey, day.Seed);
            }
        }

        public static QuotaInfo AthenaReadFrom(BinaryReader reader)
        {
            var length = reader.ReadInt32();

            if (length >= 256)
                throw new AthenaSerializationException($"Days has a length of {length} exceeding the max 255");
            
            var days = new DayInfo[length];
            for (var i = 0; i < length; i++)
            {
                days[i] = DayInfo.AthenaReadFrom(reader);
            }

            return new QuotaInfo{Days = days};
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(Days.Length);
            foreach (var day in Days)
            {
                day.AthenaWriteTo(writer);
            }
        }
    }
}
