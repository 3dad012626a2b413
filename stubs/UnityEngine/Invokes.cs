// Part of the MonoBehaviour stand-in: the Invoke / InvokeRepeating timers (scaled time), run once per frame.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Invokes
	{
		class Entry
		{
			public MonoBehaviour Owner;
			public string Method;
			public double Due;
			public float Repeat;
			public bool Cancelled;
		}

		static List<Entry> sAll = new List<Entry>();

		internal static void Clear() { sAll.Clear(); }

		internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
		{
			sAll.Add(new Entry { Owner = owner, Method = method, Due = Time.Exact + time - 1e-6, Repeat = repeat });
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			foreach (Entry e in sAll)
				if (e.Owner == (object)owner && (method == null || e.Method == method))
					e.Cancelled = true;
		}

		internal static void Run()
		{
			int count = sAll.Count;
			for (int i = 0; i < count; i++)
			{
				Entry e = sAll[i];
				if (e.Cancelled || Time.Exact < e.Due)
					continue;
				if (!Object.Alive(e.Owner))
				{
					e.Cancelled = true;
					continue;
				}
				if (e.Repeat > 0f)
					e.Due += e.Repeat;
				else
					e.Cancelled = true;
				MethodInfo mi = Messages.FindMethod(e.Owner.GetType(), e.Method, null);
				if (mi == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
					e.Cancelled = true;
					continue;
				}
				Messages.Call(mi, e.Owner, null);
			}
			sAll.RemoveAll(x => x.Cancelled);
		}
	}
}
