/*
 * Sets up shared JSON options that write properties and enums in camelCase and use custom
 * converters for crew IDs and namespaced keys. Keys appear in JSON as "namespace:key" strings, and
 * a bare string falls back to the lethal_company namespace.
 */
namespace Diomedes.API;

using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

public static class DiomedesAPI
{
	public static readonly JsonSerializerOptions JSONSettings = new()
	{
		PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
		Converters =
		{
			new CrewIDConverter(),
			new DiomedesKeyConverter(),
			new JsonStringEnumConverter(JsonNamingPolicy.CamelCase)
		}
	};
}

/// <summary>
/// Represents a DiomedesKey as used in the LCO and LL data files.
/// </summary>
public sealed record DiomedesKey(string Namespace, string Key)
{
	/// <summary>
	/// Parse reverses this format, so a key round-trips as long as neither part contains a colon.
	/// </summary>
	public override string ToString() => $"{Namespace}:{Key}";

	public bool IsVanilla() => Namespace == "lethal_company";
	public bool IsDiomedes() => Namespace == "diomedes";

	public static DiomedesKey Parse(string input)
	{
		var split = input.Split(':');
		// A bare "shovel" becomes ("lethal_company", "shovel"), while "diomedes:x" splits into
		// namespace and key; any text after a second colon is dropped.
		if (split.Length == 1)
			return new DiomedesKey("lethal_company", split[0]);
		return new DiomedesKey(split[0], split[1]);
	}
}

/// <summary>
/// Converts DiomedesKeys to and from their string representation in JSON.
/// </summary>
public sealed class DiomedesKeyConverter : JsonConverter<DiomedesKey>
{
	public override DiomedesKey? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		var input = reader.GetString();
		// A JSON null token yields a null key instead of reaching Parse.
		if (input == null) return null;
		return DiomedesKey.Parse(input);
	}

	public override void Write(Utf8JsonWriter writer, DiomedesKey value, JsonSerializerOptions options)
		=> writer.WriteStringValue(value.ToString());
}
