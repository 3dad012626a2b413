// Stand-in for UnityEngine.Resources, reading the repository's Resources/ folder: a TextAsset from <path>.*, a
// ScriptableObject from <path>.json (fields set by name; an optional "$type" names a subclass), a prefab (GameObject
// or Component type) as a blank placeholder GameObject carrying the requested component or the components
// Resources/prefabs.txt lists for the path ("path: Type1, Type2" lines); else null. Loaded assets are cached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, Object> sCache = new Dictionary<string, Object>();
		static Dictionary<string, string[]> sPrefabs;

		internal static void Clear()
		{
			sCache.Clear();
			sPrefabs = null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
				return Prefab(path, type);
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				return Asset(path, type);
			if (type.IsAssignableFrom(typeof(GameObject)) && Prefabs().ContainsKey(path))
				return Prefab(path, typeof(GameObject));
			if (type.IsAssignableFrom(typeof(TextAsset)))
				return Text(path);
			return null;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			ResourceRequest request = new ResourceRequest();
			request.mAsset = Load(path);
			request.mDone = true;
			return request;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (KeyValuePair<Object, object> kv in Object.sAll)
				if (kv.Key is T t && Object.Alive(t))
					list.Add(t);
			return list.ToArray();
		}

		static string Name(string path) { return path.Substring(path.LastIndexOf('/') + 1); }

		static Dictionary<string, string[]> Prefabs()
		{
			if (sPrefabs != null)
				return sPrefabs;
			sPrefabs = new Dictionary<string, string[]>();
			string file = Path.Combine(Engine.ResourcesRoot, "prefabs.txt");
			if (File.Exists(file))
			{
				foreach (string raw in File.ReadAllLines(file))
				{
					string line = raw.Trim();
					int colon = line.IndexOf(':');
					if (line.Length == 0 || line.StartsWith("#") || colon < 0)
						continue;
					sPrefabs[line.Substring(0, colon).Trim()] = line.Substring(colon + 1)
						.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
				}
			}
			return sPrefabs;
		}

		static Object Prefab(string path, Type type)
		{
			string key = "prefab:" + path;
			GameObject go;
			bool fresh = false;
			if (sCache.TryGetValue(key, out Object cached) && Object.Alive(cached))
				go = (GameObject)cached;
			else
			{
				fresh = true;
				Lifecycle.sAssetMode++;
				try
				{
					go = new GameObject(Name(path));
					if (Prefabs().TryGetValue(path, out string[] names))
					{
						foreach (string n in names)
						{
							Type t = Engine.FindType(n);
							if (t == null)
								Debug.LogError("prefabs.txt: unknown component type " + n + " for " + path);
							else if (go.GetComponent(t) == null)
								go.AddComponent(Placeholders.Concrete(t));
						}
					}
				}
				finally
				{
					Lifecycle.sAssetMode--;
				}
				sCache[key] = go;
			}
			Component c = type == typeof(GameObject) ? null : go.GetComponent(type);
			if (c == null && type != typeof(GameObject))
			{
				Type ct = Placeholders.Concrete(type);
				if (ct == null)
					return null;
				c = go.AddComponent(ct);
				fresh = true;
			}
			if (fresh)
				Placeholders.Fill(go);
			return type == typeof(GameObject) ? go : c;
		}

		static Object Asset(string path, Type type)
		{
			string key = "asset:" + path;
			if (sCache.TryGetValue(key, out Object cached) && Object.Alive(cached))
				return type.IsInstanceOfType(cached) ? cached : null;
			string file = Path.Combine(Engine.ResourcesRoot, path + ".json");
			if (!File.Exists(file))
				return null;
			ScriptableObject so;
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				JsonElement root = doc.RootElement;
				Type actual = root.TryGetProperty("$type", out JsonElement t) ? Engine.FindType(t.GetString()) : Placeholders.Concrete(type);
				if (actual == null || !type.IsAssignableFrom(actual))
					return null;
				so = ScriptableObject.CreateBlank(actual);
				so.mName = Name(path);
				Serial.SetFields(so, root);
			}
			Serial.Defaults(so);
			sCache[key] = so;
			so.Wake();
			return so;
		}

		static Object Text(string path)
		{
			string key = "text:" + path;
			if (sCache.TryGetValue(key, out Object cached))
				return cached;
			string full = Path.Combine(Engine.ResourcesRoot, path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir))
				return null;
			string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
			if (file == null)
				return null;
			TextAsset asset = new TextAsset(Name(path), File.ReadAllBytes(file));
			sCache[key] = asset;
			return asset;
		}
	}
}
