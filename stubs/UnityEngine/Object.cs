// Stand-in for UnityEngine.Object: instance ids, names, destroyed objects equal to null, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int sNextId;
		internal static ConditionalWeakTable<Object, object> sAll = new ConditionalWeakTable<Object, object>();

		internal int mId;
		internal string mName;
		internal bool mDestroyed;
		internal bool mKeepOnLoad;

		public Object()
		{
			mId = ++sNextId;
			sAll.AddOrUpdate(this, null);
		}

		internal static int NewId() { return ++sNextId; }

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return mName ?? ""; }
		internal virtual void SetName(string value) { mName = value; }

		public int GetInstanceID() { return mId; }

		internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.mDestroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool la = Alive(a), lb = Alive(b);
			if (!la || !lb)
				return !la && !lb;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return Alive(o); }

		public override bool Equals(object other)
		{
			if (other == null)
				return mDestroyed;
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() { return mId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			Lifecycle.QueueDestroy(obj, t);
		}

		public static void DestroyObject(Object obj, float t = 0f)
		{
			Lifecycle.QueueDestroy(obj, t);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored and the object is destroyed either way, unlike Unity,
		/// which refuses to destroy an asset and logs an error unless this argument is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			Lifecycle.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component c ? c.gameObject : null);
			if (go != null)
				go.transform.root.gameObject.mKeepOnLoad = true;
			else if (Alive(target))
				target.mKeepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in Lifecycle.SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					result.Add(go);
				foreach (Component c in go.mComponents)
					if (type.IsInstanceOfType(c) && !c.mDestroyed)
						result.Add(c);
			}
			return result.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
		}

	}
}
