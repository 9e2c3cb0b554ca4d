/*
 * The full race schedule: an array of quotas, each holding an array of days. It is written as an
 * Int32 quota count followed by each QuotaInfo, and reading rejects counts of 256 or more.
 * DebugLog prints a header per quota and leaves the day lines to QuotaInfo.DebugLog.
 */
using System.Diagnostics.CodeAnalysis;
using Athena;
using Serilog;

namespace Diomedes.Shared.GameMode.Race
{
    [PacketSerializable]
    public class RaceGameData
    {
        public QuotaInfo[] Quotas { get; init; } = Array.Empty<QuotaInfo>();

        public void DebugLog(ILogger logger)
        {
            for (var i = 0; i < Quotas.Length; i++)
            {
                var quota = Quotas[i];
                logger.Information("Quota {Quota}:", i);
                quota.DebugLog(logger);
            }
        }

        /// <summary>
        /// Looks up a day by zero-based quota and day index. Indexes must be non-negative, because
        /// only the upper bounds are checked: with 3 quotas, quota 3 returns false with null, while
        /// quota -1 throws IndexOutOfRangeException.
        /// </summary>
        public bool TryGetDay(int quota, int day, [NotNullWhen(true)] out DayInfo? dayInfo)
        {
            dayInfo = null;

            if (quota >= Quotas.Length)
            {
                return false;
            }
            
            if (day >= Quotas[quota].Days.Length)
            {
                return false;
            }

            dayInfo = Quotas[quota].Days[day];
            return true;
        }

        public static RaceGameData AthenaReadFrom(BinaryReader reader)
        {
            var length = reader.ReadInt32();

            if (length >= 256)
                throw new AthenaSerializationException($"Quotas has a length of {length} exceeding the max 255");
            
            var quotas = new QuotaInfo[length];
            for (var i = 0; i < length; i++)
            {
                quotas[i] = QuotaInfo.AthenaReadFrom(reader);
            }

            return new RaceGameData{Quotas = quotas};
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(Quotas.Length);
            foreach (var quota in Quotas)
            {
                quota.AthenaWriteTo(writer);
            }
        }
    }
}
