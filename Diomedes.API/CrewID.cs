/*
 * Wraps a crew identifier in a one-byte struct, and the attached converter serializes it as a bare
 * JSON number rather than an object.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Diomedes.API
{
    [JsonConverter(typeof(CrewIDConverter))]
    public record struct CrewID(byte Value);

    public record Crew(CrewID CrewID, string Name, SimpleUser Captain, List<SimpleUser> Players);

    public class CrewIDConverter : JsonConverter<CrewID>
    {
        public override CrewID Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // GetByte throws unless the token is a number from 0 to 255, so larger or negative ids
            // fail to deserialize.
            return new CrewID(reader.GetByte());
        }

        public override void Write(Utf8JsonWriter writer, CrewID value, JsonSerializerOptions options)
        {
            writer.WriteNumberValue(value.Value);
        }
    }
}
