/*
 * Describes one in-game day by moon key, weather key, company-day flag and seed, and converts it
 * to and from a binary stream. AthenaWriteTo writes the flag, then the seed, then each key as an
 * Int32 byte count followed by its UTF-16 bytes. AthenaReadFrom reads the fields back in the same
 * order, so the two methods must change together.
 */
using System.Text;
using Athena;

namespace Diomedes.Shared.GameMode
{
    [PacketSerializable]
    public class DayInfo
    {
        public string MoonKey { get; set; } = string.Empty;
        public string WeatherKey { get; set; } = string.Empty;
        public bool IsCompanyDay { get; set; } = false;
        public int Seed { get; set; }

        /// <summary>
        /// Equality compares only Seed, so two days with different moons but equal seeds are equal.
        /// Two nulls are equal, and a null never equals a day. Equals and GetHashCode are not
        /// overridden here, so hashing collections still see reference identity.
        /// </summary>
        public static bool operator ==(DayInfo day1, DayInfo day2) => day1?.Seed == day2?.Seed;

        public static bool operator !=(DayInfo day1, DayInfo day2) => !(day1 == day2);

        public static DayInfo AthenaReadFrom(BinaryReader reader)
        {
            var isCompanyDay = reader.ReadBoolean();
            var seed = reader.ReadInt32();

            string moonKey;
            {
                var length = reader.ReadInt32();

                // The limit counts bytes, not characters. UTF-16 uses two bytes per character, so
                // a key that reads back can hold at most 127 characters.
                if (length >= 256)
                    throw new AthenaSerializationException($"MoonKey has a length of {length} exceeding the max 255");

                moonKey = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
            }

            string weatherKey;
            {
                var length = reader.ReadInt32();

                if (length >= 256)
                    throw new AthenaSerializationException($"WeatherKey has a length of {length} exceeding the max 255");
                
                weatherKey = new string(Encoding.Unicode.GetChars(reader.ReadBytes(length)));
            }

            return new DayInfo
            {
                IsCompanyDay = isCompanyDay,
                Seed = seed,
                MoonKey = moonKey,
                WeatherKey = weatherKey
            };
        }

        public void AthenaWriteTo(BinaryWriter writer)
        {
            writer.Write(IsCompanyDay);
            writer.Write(Seed);
            
            var moonKeyBytes = Encoding.Unicode.GetBytes(MoonKey);
            writer.Write(moonKeyBytes.Length);
            writer.Write(moonKeyBytes);
            
            var weatherKeyBytes = Encoding.Unicode.GetBytes(WeatherKey);
            writer.Write(weatherKeyBytes.Length);
            writer.Write(weatherKeyBytes);
        }
    }
}
