// Stand-in for UnityEngine.PlayerPrefs: typed key/values kept in PlayerPrefs.json under persistentDataPath, read on
// first use and written on Save and at quit.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> sValues;

		static string FilePath { get { return Path.Combine(Engine.PersistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (sValues == null)
				{
					sValues = new Dictionary<string, object>();
					if (File.Exists(FilePath))
					{
						var raw = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath));
						foreach (var kv in raw)
						{
							string v = kv.Value[1];
							// Each stored entry is a type tag plus text, and only "i" (int) and
							// "s" (string) exist, so there is no float kind as in Unity's
							// PlayerPrefs.
							sValues[kv.Key] = kv.Value[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : (object)v;
						}
					}
				}
				return sValues;
			}
		}

		internal static void Reload() { sValues = null; }

		public static void Save()
		{
			var raw = new Dictionary<string, string[]>();
			foreach (var kv in Values)
			{
				string type = kv.Value is int ? "i" : "s";
				raw[kv.Key] = new[] { type, string.Format(CultureInfo.InvariantCulture, "{0}", kv.Value) };
			}
			Directory.CreateDirectory(Engine.PersistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(raw));
		}

		static T Get<T>(string key, T defaultValue)
		{
			return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }
	}
}
