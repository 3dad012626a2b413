// The start's commands, one per line: frames N, send OBJECT METHOD [ARG], tap X Y, drag X1 Y1 X2 Y2 [X3 Y3 ...] (pressed
// on the first point, moved through the others in turn, released on the last), screen, tree, quit; and the phone's part: pause (the app is left: OnApplicationFocus(false), OnApplicationPause(true)), resume
// (it comes back: OnApplicationPause(false), OnApplicationFocus(true)), push FIELD=VALUE ... (a push notification
// arrives with those fields, handed to the game by the Swrve SDK; a word without = goes on the value before it),
// message N (the N-th button of the Swrve in-app message on show, as `screen` lists them, is pressed). OBJECT is a
// name or a path; where siblings share a name, NAME[I] is the I-th of them, as `screen` prints it. Lines starting
// with # are comments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
	public static class Commands
	{
		const int DragSteps = 10;

		// Runs one command line; false once the run is over (quit, or the game called Application.Quit).
		public static bool Run(string line, TextWriter output)
		{
			string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
				return true;
			output.WriteLine("> " + line.Trim());
			try
			{
				switch (words[0])
				{
					case "frames":
						Engine.Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
						break;
					case "send":
						Send(words[1], words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null, output);
						break;
					case "tap":
						Tap(F(words[1]), F(words[2]));
						break;
					case "drag":
						Drag(words.Skip(1).Select(F).ToArray());
						break;
					case "screen":
						PrintScreen(output);
						break;
					case "tree":
						foreach (GameObject root in Engine.Roots())
							PrintTree(root, 0, output);
						break;
					case "pause":
						Engine.Focus(false);
						Engine.Pause(true);
						break;
					case "resume":
						Engine.Pause(false);
						Engine.Focus(true);
						break;
					case "push":
						Push(words.Skip(1), output);
						break;
					case "message":
						PressMessageButton(int.Parse(words[1], CultureInfo.InvariantCulture), output);
						break;
					case "quit":
						Engine.Quit();
						return false;
					default:
						output.WriteLine("unknown command: " + words[0]);
						break;
				}
			}
			catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
			{
				output.WriteLine("bad command: " + line.Trim());
			}
			if (Engine.QuitRequested)
			{
				Engine.Quit();
				return false;
			}
			return true;
		}

		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		static IEnumerable<GameObject> All()
		{
			Stack<Transform> stack = new Stack<Transform>();
			List<GameObject> roots = Engine.Roots();
			for (int i = roots.Count - 1; i >= 0; i--)
				stack.Push(roots[i].transform);
			while (stack.Count > 0)
			{
				Transform t = stack.Pop();
				yield return t.gameObject;
				for (int i = t.childCount - 1; i >= 0; i--)
					stack.Push(t.GetChild(i));
			}
		}

		static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

		// The name with, where siblings share it, the place among them: NAME[I], I from 1.
		static string IndexedName(Transform t)
		{
			List<Transform> twins = (t.parent == null ? Engine.Roots().Select(r => r.transform) : t.parent.Cast<Transform>()).Where(s => s.name == t.name).ToList();
			return twins.Count > 1 ? t.name + "[" + (twins.IndexOf(t) + 1) + "]" : t.name;
		}

		// The path below root (the whole path when root is null), each name indexed where siblings share it.
		static string IndexedPath(Transform t, Transform root)
		{
			return t == root ? t.name : t.parent == root || t.parent == null ? IndexedName(t) : IndexedPath(t.parent, root) + "/" + IndexedName(t);
		}

		public static GameObject Find(string nameOrPath)
		{
			string path = nameOrPath.TrimStart('/');
			bool indexed = path.Contains("[");
			Func<string, bool> matches = p => p == path || p.EndsWith("/" + path);
			Func<GameObject, bool> match = nameOrPath.Contains("/")
				? (Func<GameObject, bool>)(go => matches(PathOf(go.transform)) || indexed && matches(IndexedPath(go.transform, null)))
				: go => go.name == nameOrPath || indexed && IndexedName(go.transform) == nameOrPath;
			List<GameObject> found = All().Where(match).ToList();
			return found.FirstOrDefault(go => go.activeInHierarchy) ?? found.FirstOrDefault();
		}

		static void Push(IEnumerable<string> words, TextWriter output)
		{
			Dictionary<string, object> fields = new Dictionary<string, object>();
			string field = null;
			foreach (string word in words)
			{
				int split = word.IndexOf('=');
				if (split > 0)
					fields[field = word.Substring(0, split)] = word.Substring(split + 1);
				else if (field != null)
					fields[field] += " " + word;
			}
			if (SwrveService.Instance == null)
				output.WriteLine("no push receiver");
			else
			{
				// The push reaches the game as a message does: an exception in its handling is logged and the run goes on.
				try { SwrveService.Instance.SDK.NotificationReceived(fields); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		static void PressMessageButton(int number, TextWriter output)
		{
			SwrveSDK sdk = SwrveService.Instance != null ? SwrveService.Instance.SDK : null;
			if (sdk == null || sdk.CurrentFormat == null || number < 1 || number > sdk.CurrentFormat.Buttons.Count)
				output.WriteLine("no message button " + number);
			else
				sdk.PressButton(sdk.CurrentFormat.Buttons[number - 1]);
		}

		static void Send(string target, string method, string arg, TextWriter output)
		{
			GameObject go = Find(target);
			if (go == null)
			{
				output.WriteLine("no object " + target);
				return;
			}
			object value = arg;
			if (arg != null)
			{
				foreach (Component c in go.GetComponents<Component>())
				{
					for (Type t = c.GetType(); t != null && value is string; t = t.BaseType)
					{
						MethodInfo mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
							.FirstOrDefault(m => m.Name == method && m.GetParameters().Length == 1);
						if (mi != null)
							value = Convert(arg, mi.GetParameters()[0].ParameterType);
					}
				}
			}
			go.SendMessage(method, value, SendMessageOptions.RequireReceiver);
		}

		static object Convert(string arg, Type type)
		{
			if (type.IsEnum)
				return Enum.Parse(type, arg, true);
			if (type == typeof(string) || type == typeof(object))
				return arg;
			return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
		}

		static void Tap(float x, float y)
		{
			Engine.SetMouse(x, y, true);
			Engine.Frames(2);
			Engine.SetMouse(x, y, false);
			Engine.Frame();
		}

		static void Drag(float[] xy)
		{
			if (xy.Length < 4 || xy.Length % 2 != 0)
				throw new FormatException();
			Engine.SetMouse(xy[0], xy[1], true);
			Engine.Frame();
			for (int p = 2; p < xy.Length; p += 2)
				for (int i = 1; i <= DragSteps; i++)
				{
					float k = (float)i / DragSteps;
					Engine.SetMouse(xy[p - 2] + (xy[p] - xy[p - 2]) * k, xy[p - 1] + (xy[p + 1] - xy[p - 1]) * k, true);
					Engine.Frame();
				}
			Engine.SetMouse(xy[xy.Length - 2], xy[xy.Length - 1], false);
			Engine.Frame();
		}

		static void PrintTree(GameObject go, int depth, TextWriter output)
		{
			string comps = string.Join(", ", go.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name));
			output.WriteLine(new string(' ', depth * 2) + go.name + (comps.Length > 0 ? " [" + comps + "]" : "") + (go.activeSelf ? "" : " (inactive)"));
			foreach (Transform child in go.transform)
				PrintTree(child.gameObject, depth + 1, output);
		}

		static bool Shown(Component c) { return c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled); }

		// The headless screen: every shown view (active GameObject with a View component; a view out of focus may
		// disable its component but stays on screen) with the texts of the active components under it that have a
		// string `text` property (tk2dTextMesh and the like), each after its path below the view; sibling texts at the
		// same path (lists) on one line, the first and last shown; empty single texts left out; then the view's active
		// tk2d buttons (tk2dUIItem whose collider takes touches) by path, names indexed where siblings share them (such
		// a button's first text after it); texts outside any view next (by whole path), the fill of the meters shown (the
		// special move's, the in-level stars') and the buttons outside any view; the Swrve in-app message on show and its
		// buttons (for `message N`) last.
		static void PrintScreen(TextWriter output)
		{
			Dictionary<GameObject, List<KeyValuePair<string, string>>> texts = new Dictionary<GameObject, List<KeyValuePair<string, string>>>();
			List<GameObject> views = new List<GameObject>();
			List<KeyValuePair<string, string>> loose = new List<KeyValuePair<string, string>>();
			foreach (GameObject go in All().Where(g => g.activeInHierarchy))
			{
				if (go.GetComponent<View>() != null)
				{
					views.Add(go);
					texts[go] = new List<KeyValuePair<string, string>>();
				}
				foreach (Component c in go.GetComponents<Component>())
				{
					PropertyInfo p = c.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public);
					if (p == null || p.PropertyType != typeof(string) || !Shown(c) || p.GetIndexParameters().Length > 0)
						continue;
					string text = (string)p.GetValue(c);
					GameObject owner = Owner(go.transform.parent, texts);
					(owner != null ? texts[owner] : loose).Add(new KeyValuePair<string, string>(owner != null ? RelativePath(go.transform, owner.transform) : PathOf(go.transform), text));
				}
			}
			foreach (GameObject view in views)
			{
				string types = string.Join(", ", view.GetComponents<View>().Select(c => c.GetType().Name));
				output.WriteLine("view " + PathOf(view.transform) + " [" + types + "]");
				PrintTexts(texts[view], output);
				PrintButtons(view.GetComponentsInChildren<tk2dUIItem>(), view.transform, texts, output);
			}
			if (loose.Count > 0)
			{
				output.WriteLine("texts outside views:");
				PrintTexts(loose, output);
			}
			List<string> meters = All().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Component>())
				.Select(c => c is SpecialMoveMeter meter ? Fill(c, meter.Sprite) : c is InGameStarUI star ? Fill(c, star.Icon) : null).Where(m => m != null).ToList();
			if (meters.Count > 0)
				output.WriteLine("meters: " + string.Join(", ", meters));
			PrintButtons(Engine.Roots().SelectMany(r => r.GetComponentsInChildren<tk2dUIItem>()), null, texts, output);
			SwrveSDK sdk = SwrveService.Instance != null ? SwrveService.Instance.SDK : null;
			if (sdk != null && sdk.CurrentFormat != null)
			{
				output.WriteLine("swrve message (trigger " + sdk.CurrentFormat.Message.Trigger + ")");
				output.WriteLine("  buttons: " + string.Join(", ", sdk.CurrentFormat.Buttons.Select((b, i) => (i + 1) + " "
					+ (b.ActionType == Swrve.Messaging.SwrveActionType.Dismiss ? "dismiss" : "\"" + b.Action + "\""))));
			}
		}

		// A meter by path with its fill: the height of its clipped sprite, in percent.
		static string Fill(Component meter, tk2dClippedSprite sprite)
		{
			return PathOf(meter.transform) + " " + Mathf.RoundToInt(sprite.clipTopRight.y * 100f) + "%";
		}

		// The shown buttons (tk2dUIItem whose collider takes touches) of the view (root null: outside any view).
		static void PrintButtons(IEnumerable<tk2dUIItem> items, Transform root, Dictionary<GameObject, List<KeyValuePair<string, string>>> views, TextWriter output)
		{
			List<string> buttons = items.Where(c => Shown(c) && Owner(c.transform, views) == (root != null ? root.gameObject : null)
				&& (c.GetComponent<Collider>() == null || c.GetComponent<Collider>().enabled))
				.Select(c => Label(IndexedPath(c.transform, root), c)).ToList();
			if (buttons.Count > 0)
				output.WriteLine((root != null ? "  buttons: " : "buttons outside views: ") + string.Join(", ", buttons));
		}

		static string Label(string path, Component button)
		{
			if (!path.Contains("["))
				return path;
			Component text = button.GetComponentsInChildren<Component>().FirstOrDefault(c => Shown(c) && c.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public)?.PropertyType == typeof(string));
			return text == null ? path : path + " \"" + text.GetType().GetProperty("text").GetValue(text) + "\"";
		}

		static GameObject Owner(Transform t, Dictionary<GameObject, List<KeyValuePair<string, string>>> views)
		{
			for (; t != null && !views.ContainsKey(t.gameObject); t = t.parent)
			{
			}
			return t == null ? null : t.gameObject;
		}

		static string RelativePath(Transform t, Transform root)
		{
			return t == root || t.parent == root ? t.name : RelativePath(t.parent, root) + "/" + t.name;
		}

		static void PrintTexts(List<KeyValuePair<string, string>> texts, TextWriter output)
		{
			foreach (IGrouping<string, string> group in texts.GroupBy(t => t.Key, t => "\"" + (t.Value ?? "").Replace("\n", "\\n") + "\""))
			{
				List<string> values = group.ToList();
				if (values.Count > 1)
					output.WriteLine("  " + group.Key + " x" + values.Count + ": " + (values.Count > 4 ? values[0] + " ... " + values[values.Count - 1] : string.Join(" ", values)));
				else if (values[0] != "\"\"")
					output.WriteLine("  " + group.Key + ": " + values[0]);
			}
		}
	}
}
