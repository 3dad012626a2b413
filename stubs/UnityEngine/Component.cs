// Stand-in for UnityEngine.Component: a part of a GameObject, with shortcuts to its GameObject's members.
namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject mGameObject;

		// A component made with `new` instead of AddComponent compares equal to null, as in Unity.
		public Component() { mDestroyed = true; }

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject.transform; } }

		internal override string GetName() { return mGameObject != null ? mGameObject.name : base.GetName(); }
		internal override void SetName(string value) { if (mGameObject != null) mGameObject.name = value; else base.SetName(value); }

		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }
	}
}
