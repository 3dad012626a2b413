// Stands in for the studio's backend client's JSON mapper (Mirrors): fills an object's public fields and properties
// from JSON (names matched without case, enums by name or number). Handed on to System.Text.Json.
using System.Text.Json;
using System.Text.Json.Serialization;

public static class MirrorsJson
{
	private static readonly JsonSerializerOptions sOptions = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter() } };

	public static T DeserializeObject<T>(string json)
	{
		return JsonSerializer.Deserialize<T>(json, sOptions);
	}
}
