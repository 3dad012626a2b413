// Stands in for the imJSON library (imJSONLib.JSON): Parse reads a JSON text into a node, whose ToString(int) writes it
// back indented by that many spaces a level. Parsing and writing are handed on to System.Text.Json.
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace imJSONLib
{
	public static class JSON
	{
		public static JSONNode Parse(string json)
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				return new JSONNode(document.RootElement.Clone());
			}
		}
	}

	public class JSONNode
	{
		readonly JsonElement _element;

		internal JSONNode(JsonElement element)
		{
			_element = element;
		}

		public string ToString(int indent)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, IndentSize = indent, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					_element.WriteTo(writer);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}
	}
}
