/*
 * Static helpers shared across the project. Reflection over game-mode properties tagged with
 * GameSettingsRefAttribute lists or replaces their settings objects, and a scan of PacketID's
 * public fields finds the highest value. Small formatters produce ordinals, percentages, signed
 * differences, durations, group names and English lists, and one method computes a clamped
 * progress fraction between two times. TryUpdateGameSettings needs each tagged property's type to
 * expose a static AthenaReadFrom(BinaryReader), which the settings classes below provide.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Athena;
using Diomedes.Shared.GameMode;
using Diomedes.Shared.GameMode.GameSettings;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Diomedes.Shared
{
    public static class DiomedesHelpers
    {
        public const int LATEST_LC_VERSION = 81;

        /// <summary>
        /// Shared Newtonsoft settings that map member names to snake_case, so StartingCredits
        /// becomes starting_credits. Readonly fixes only the reference, so a caller that mutates
        /// the object changes it for every other user.
        /// </summary>
        public static readonly JsonSerializerSettings JSONSettings = new()
        {
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
            }
        };

        /// <summary>
        /// Returns the settings type of each public property on T that carries
        /// GameSettingsRefAttribute, in the order reflection lists them. Properties without the
        /// attribute are skipped, so a mode with none gives an empty list. It inspects the static
        /// type T, not a runtime subtype.
        /// </summary>
        public static List<GameSettingsType> GetSettingsForGameMode<T>() where T : IGameMode
        {
            var types = new List<GameSettingsType>();
            foreach (var property in typeof(T).GetProperties())
            {
                var attribute = property.GetCustomAttribute<GameSettingsRefAttribute>();
                if (attribute != null) types.Add(attribute.SettingsType);
            }

            return types;
        }

        /// <summary>
        /// Uses the first property on the instance's runtime type whose attribute matches
        /// settingsType. It reads a new settings object through that property type's static
        /// AthenaReadFrom, stores it in the property and returns true. If no property matches,
        /// nothing is consumed from the reader and settings is null.
        /// </summary>
        public static bool TryUpdateGameSettings<T>(T gameInstance, GameSettingsType settingsType,
            BinaryReader reader, [NotNullWhen(true)] out IGameSettings? settings) where T : IGameMode
        {
            foreach (var property in gameInstance.GetType().GetProperties())
            {
                var attribute = property.GetCustomAttribute<GameSettingsRefAttribute>();
                if (attribute == null || attribute.SettingsType != settingsType) continue;

                // The null-forgiving operator means a property type without an AthenaReadFrom
                // method fails here with an exception instead of returning false.
                settings = (IGameSettings?)property.PropertyType.GetMethod("AthenaReadFrom")!
                    .Invoke(null, new object[] { reader });

                property.SetValue(gameInstance, settings);
                return true;
            }
            
            settings = null;
            return false;
        }

        /// <summary>
        /// Reads each public field of PacketID as a ushort and keeps the largest. Because max
        /// starts at 0, an empty field list returns 0.
        /// </summary>
        public static ushort GetMaxPacketID()
        {
            ushort max = 0;
            var fields = typeof(PacketID).GetFields();
            foreach (var t in fields)
            {
                var val = (ushort) t.GetValue(null)!;
                if (val > max)
                {
                    max = val;
                }
            }

            return max;
        }
        
        /// <summary>
        /// Negative numbers come back without a suffix. The 11–13 check runs before the last-digit
        /// switch because those numbers end in 1–3 yet take "th": 112 gives rem100 12 and "112th",
        /// while 122 falls through to "122nd".
        /// </summary>
        public static string ToOrdinal(int number)
        {
            if (number < 0)
                return number.ToString();

            var rem100 = number % 100;
            if (rem100 == 11 || rem100 == 12 || rem100 == 13)
                return number + "th";

            return (number % 10) switch
            {
                1 => number + "st",
                2 => number + "nd",
                3 => number + "rd",
                _ => number + "th"
            };
        }

        /// <summary>
        /// Scales a 0–1 fraction to a rounded percent: 0.456 becomes 45.6, rounded to 46, giving
        /// "46%". Math.Round rounds halves to even, so 0.125 gives 12.5 and then "12%".
        /// </summary>
        public static string ToPercentage(float value) => Math.Round(value * 100) + "%";
        
        /// <summary>
        /// Signed text for how far actual is from target: target 10 and actual 13 give "+3", target
        /// 10 and actual 7 give "-3", and equal values give "0" with no sign.
        /// </summary>
        public static string ToFormattedDifference(int target, int actual)
        {
            if (target == actual)
            {
                return "0";
            }

            if (target < actual)
            {
                return $"+{actual - target}";
            }
            
            return $"-{target - actual}";
        }
        
        /// <summary>
        /// Chooses whether ToDuration prints an hours field.
        /// </summary>
        public enum DurationFormat {
            AlwaysIncludeHours,
            IncludeHours,
            NeverIncludeHours,
        }

        /// <summary>
        /// AlwaysIncludeHours always prints hh:mm:ss, and IncludeHours does so only for spans of at
        /// least one hour; otherwise the output is mm:ss and the hours are dropped. Hours come from
        /// TotalHours, so 26.5 hours prints "26:30:00" rather than wrapping at a day, while 1h05m
        /// in mm:ss form prints "05:00".
        /// </summary>
        public static string ToDuration(TimeSpan timer, DurationFormat format = DurationFormat.AlwaysIncludeHours)
        {
            if (format == DurationFormat.AlwaysIncludeHours || (format == DurationFormat.IncludeHours && timer.TotalHours >= 1))
            {
                return $"{(int)timer.TotalHours:D2}:{timer.Minutes:D2}:{timer.Seconds:D2}";
            }
            
            return $"{timer.Minutes:D2}:{timer.Seconds:D2}";
        }

        /// <summary>
        /// Every count outside 1–4, including 0 and negatives, maps to "Crowd".
        /// </summary>
        public static string GroupSizeName(int number) =>
            number switch
            {
                1 => "Solo",
                2 => "Duo",
                3 => "Trio",
                4 => "Squad",
                _ => "Crowd"
            };

        /// <summary>
        /// Joins with commas and a final "and", with no serial comma: ["a","b","c"] gives "a, b and
        /// c" and two items give "a and b". A null or empty list gives an empty string.
        /// </summary>
        public static string ToNaturalList(IList<string> items)
        {
            if (items == null || items.Count == 0)
                return string.Empty;

            if (items.Count == 1)
                return items[0];

            return $"{string.Join(", ", items.Take(items.Count - 1))} and {items.Last()}";
        }

        /// <summary>
        /// Fraction of the start-to-end span that now has covered, clamped to 0–1. With start
        /// 10:00, end 10:10 and now 10:05 the result is 0.5; times before start give 0 and times
        /// after end give 1.
        /// </summary>
        public static float GetProgress(DateTime start, DateTime end, DateTime now)
        {
            return Math.Clamp((float)((now - start).TotalSeconds / (end - start).TotalSeconds), 0, 1);
        }
        
    }
}
