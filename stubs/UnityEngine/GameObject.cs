// Stand-in for UnityEngine.GameObject: hierarchy node with components, active state, tag, layer, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> mComponents = new List<Component>();
		internal bool mActiveSelf = true;
		internal bool mIsAsset;
		Transform mTransform;

		/// <summary>
		/// Any string can be assigned as the tag here, whereas Unity throws when the tag is not
		/// defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// Any number is kept as the layer here, whereas Unity accepts only 0 to 31 and logs an
		/// error for other values.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			mName = name;
			mIsAsset = Lifecycle.sAssetMode > 0;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mTransform.mDestroyed = false;
			mComponents.Add(mTransform);
			if (!mIsAsset)
				Lifecycle.AddSceneObject(this);
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return mActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = mTransform; t != null; t = t.mParent)
					if (!t.mGameObject.mActiveSelf)
						return false;
				return !mDestroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (mActiveSelf == value)
				return;
			Transform p = mTransform.mParent;
			bool parentActive = p == null || p.mGameObject.activeInHierarchy;
			mActiveSelf = value;
			if (parentActive)
			{
				if (value)
					Lifecycle.Activate(this);
				else
					Lifecycle.Deactivate(this);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(rc.m_Type0) == null)
					AddComponent(Placeholders.Concrete(rc.m_Type0));
			Component c = (Component)Activator.CreateInstance(type, true);
			if (c is MonoBehaviour && !Serial.IsStub(type))
				Serial.Defaults(c);
			c.mGameObject = this;
			c.mDestroyed = false;
			mComponents.Add(c);
			if (!mIsAsset && Lifecycle.sSuspend == 0 && activeInHierarchy)
				Lifecycle.WakeComponent(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents)
				if (type.IsInstanceOfType(c) && !c.mDestroyed)
					return c;
			return null;
		}

		public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			Collect(type, list, false, true, false);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			Collect(type, list, true, includeInactive, true);
			return list.Count > 0 ? list[0] : null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			Collect(type, list, true, includeInactive, false);
			return list.ToArray();
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = mTransform; t != null; t = t.mParent)
			{
				if (!t.mGameObject.activeInHierarchy)
					continue;
				Component c = t.mGameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		void Collect(Type type, List<Component> list, bool recurse, bool includeInactive, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in mComponents)
			{
				if (type.IsInstanceOfType(c) && !c.mDestroyed)
				{
					list.Add(c);
					if (firstOnly)
						return;
				}
			}
			if (!recurse)
				return;
			foreach (Transform child in mTransform.mChildren)
			{
				child.mGameObject.Collect(type, list, true, includeInactive, firstOnly);
				if (firstOnly && list.Count > 0)
					return;
			}
		}

		static T[] Cast<T>(Component[] items)
		{
			T[] result = new T[items.Length];
			for (int i = 0; i < items.Length; i++)
				result[i] = (T)(object)items[i];
			return result;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Transform t in mTransform.GetComponentsInChildren<Transform>())
				received |= Messages.Send(t.mGameObject, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			bool path = name.Contains("/");
			foreach (GameObject go in Lifecycle.SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (!path)
				{
					if (go.name == name)
						return go;
				}
				else if (Lifecycle.PathMatches(go.transform, name))
					return go;
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined just finds nothing and gives null here, unlike Unity, which
		/// throws for it.
		/// </summary>
		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in Lifecycle.SceneObjects())
				if (go.activeInHierarchy && go.tag == tag)
					return go;
			return null;
		}
	}
}
