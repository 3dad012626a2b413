// Stand-in for the Facebook SDK's MiniJSON (Facebook.MiniJSON.Json): JSON text to and from dictionaries
// (Dictionary<string, object>), lists (List<object>), strings, longs, doubles and bools; hands on to the
// SellariaMiniJSON stand-in, which reads and writes the same shapes.
namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			return SellariaMiniJSON.Json.Deserialize(json);
		}

		public static string Serialize(object obj)
		{
			return SellariaMiniJSON.Json.Serialize(obj);
		}
	}
}
