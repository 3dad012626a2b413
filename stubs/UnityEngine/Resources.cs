// Stand-in for UnityEngine.Resources, reading the repository's Resources/ folder: a TextAsset from <path>.*, a
// ScriptableObject from <path>.json (fields set by name; an optional "$type" names a subclass), a prefab (GameObject
// or Component type) as a blank placeholder GameObject carrying the requested component or the components
// Resources/prefabs.txt lists for the path ("path: Type1, Type2" lines); else null. Loaded assets are cached.
// A prefab's children are the lines under its path ("path/child: Type @ x y Field=value", "path/child/grandchild:
// ..."): each a child GameObject with those components at that local position. Field=value sets a field of the line's
// components (JSON; a bare word is a string: an enum name, or the path of a prefab or asset - a child's path loads that
// child of the prefab), tag=value the object's tag, layer=value its layer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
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
					sPrefabs[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Replace(", ", " ")
						.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				}
			}
			return sPrefabs;
		}

		static Object Prefab(string path, Type type)
		{
			string key = "prefab:" + path;
			GameObject go;
			bool fresh = false;
			string root = Prefabs().ContainsKey(path) ? Prefabs().Keys.Where(k => path.StartsWith(k + "/")).OrderBy(k => k.Length).FirstOrDefault() : null;
			if (root != null)
				go = ((GameObject)Prefab(root, typeof(GameObject))).transform.Find(path.Substring(root.Length + 1)).gameObject;
			else if (sCache.TryGetValue(key, out Object cached) && Object.Alive(cached))
				go = (GameObject)cached;
			else
			{
				fresh = true;
				Lifecycle.sAssetMode++;
				try
				{
					go = new GameObject(Name(path));
					List<string> parts = Prefabs().Keys.Where(k => k.StartsWith(path + "/")).OrderBy(k => k.Length).ToList();
					foreach (string part in parts)
					{
						string rel = part.Substring(path.Length + 1);
						GameObject child = new GameObject(Name(part));
						child.transform.SetParent(rel.Contains('/') ? go.transform.Find(rel.Substring(0, rel.LastIndexOf('/'))) : go.transform, false);
						AddComponents(child, part);
					}
					AddComponents(go, path);
					sCache[key] = go;
					SetFields(go, path);
					foreach (string part in parts)
						SetFields(go.transform.Find(part.Substring(path.Length + 1)).gameObject, part);
				}
				finally
				{
					Lifecycle.sAssetMode--;
				}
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

		// The components a prefabs.txt line lists, and its local position ("@ x y").
		static void AddComponents(GameObject go, string path)
		{
			if (!Prefabs().TryGetValue(path, out string[] words))
				return;
			for (int i = 0; i < words.Length; i++)
			{
				if (words[i] == "@")
				{
					go.transform.localPosition = new Vector3(float.Parse(words[i + 1], CultureInfo.InvariantCulture), float.Parse(words[i + 2], CultureInfo.InvariantCulture), 0f);
					i += 2;
					continue;
				}
				if (words[i].Contains('='))
					continue;
				Type t = Engine.FindType(words[i]);
				if (t == null)
					Debug.LogError("prefabs.txt: unknown component type " + words[i] + " for " + path);
				else if (go.GetComponent(t) == null)
					go.AddComponent(Placeholders.Concrete(t));
			}
		}

		// The line's Field=value words: its tag or layer, or a field of its components.
		static void SetFields(GameObject go, string path)
		{
			if (!Prefabs().TryGetValue(path, out string[] words))
				return;
			foreach (string word in words.Where(w => w.Contains('=')))
			{
				string name = word.Substring(0, word.IndexOf('=')), value = word.Substring(name.Length + 1);
				if (name == "tag")
				{
					go.tag = value;
					continue;
				}
				if (name == "layer")
				{
					go.layer = int.Parse(value, CultureInfo.InvariantCulture);
					continue;
				}
				JsonDocument doc;
				try
				{
					doc = JsonDocument.Parse(value);
				}
				catch (JsonException)
				{
					doc = JsonDocument.Parse(JsonSerializer.Serialize(value));
				}
				foreach (Component c in go.GetComponents<Component>())
				{
					FieldInfo f = Serial.FindField(c.GetType(), name);
					if (f != null)
						f.SetValue(c, Serial.FromJson(doc.RootElement, f.FieldType));
				}
				doc.Dispose();
			}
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
