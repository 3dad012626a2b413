// Part of the engine stand-in: the scene's objects, script message order (Awake, OnEnable, Start, FixedUpdate,
// Update, LateUpdate, OnDisable, OnDestroy), the end-of-frame destroy queue, level loads and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		internal static int sAssetMode;
		internal static int sSuspend;
		static List<GameObject> sScene = new List<GameObject>();
		static List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		// Work that stand-ins of outside services finish on the next frame, as a reply from a server would arrive.
		internal static readonly List<Action> sLater = new List<Action>();
		static List<(Object obj, double due)> sDestroyQueue = new List<(Object, double)>();
		static List<(string name, bool additive, AsyncOperation op)> sLoads = new List<(string, bool, AsyncOperation)>();
		internal static Dictionary<string, Action> sScenes = new Dictionary<string, Action>();

		internal static void AddSceneObject(GameObject go) { sScene.Add(go); }

		internal static IEnumerable<GameObject> SceneObjects()
		{
			for (int i = 0; i < sScene.Count; i++)
				if (!sScene[i].mDestroyed)
					yield return sScene[i];
		}

		internal static List<GameObject> Roots()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in SceneObjects())
				if (go.transform.mParent == null)
					roots.Add(go);
			return roots;
		}

		internal static bool PathMatches(Transform t, string path)
		{
			string[] parts = path.TrimStart('/').Split('/');
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				if (t == null || t.mGameObject.name != parts[i])
					return false;
				t = t.mParent;
			}
			return !path.StartsWith("/") || t == null;
		}

		static MethodInfo Msg(object target, string name)
		{
			MethodInfo mi = Messages.FindMethod(target.GetType(), name, null);
			return mi != null && mi.GetParameters().Length == 0 ? mi : null;
		}

		internal static void Send(object target, string name)
		{
			MethodInfo mi = Msg(target, name);
			if (mi != null)
				Messages.Call(mi, target, null);
		}

		static Action Bind(MonoBehaviour mb, string name)
		{
			MethodInfo mi = Msg(mb, name);
			if (mi == null)
				return null;
			if (mi.ReturnType == typeof(void))
				return (Action)mi.CreateDelegate(typeof(Action), mb);
			return () => mi.Invoke(mb, null);
		}

		// Awake then OnEnable of one component whose GameObject is active in the scene.
		internal static void WakeComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.mDestroyed || mb.mGameObject.mIsAsset)
				return;
			if (!mb.mAwoken)
			{
				mb.mAwoken = true;
				mb.mUpdate = Bind(mb, "Update");
				mb.mLateUpdate = Bind(mb, "LateUpdate");
				mb.mFixedUpdate = Bind(mb, "FixedUpdate");
				sBehaviours.Add(mb);
				Send(mb, "Awake");
			}
			if (mb.mEnabled && !mb.mLive && !mb.mDestroyed && mb.mGameObject.activeInHierarchy)
			{
				mb.mLive = true;
				Send(mb, "OnEnable");
			}
		}

		internal static void Activate(GameObject go)
		{
			if (sSuspend > 0 || go.mIsAsset || go.mDestroyed)
				return;
			foreach (Component c in go.mComponents.ToArray())
			{
				if (!go.activeInHierarchy)
					return;
				WakeComponent(c);
			}
			foreach (Transform child in go.transform.mChildren.ToArray())
				if (child.mGameObject.mActiveSelf && go.activeInHierarchy)
					Activate(child.mGameObject);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.mComponents.ToArray())
				Disable(c as MonoBehaviour);
			foreach (Transform child in go.transform.mChildren.ToArray())
				if (child.mGameObject.mActiveSelf)
					Deactivate(child.mGameObject);
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb == null || !mb.mLive)
				return;
			mb.mLive = false;
			Coroutines.Stop(mb, c => true);
			Send(mb, "OnDisable");
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.mAwoken || mb.mDestroyed)
				return;
			if (mb.mEnabled && !mb.mLive && mb.mGameObject.activeInHierarchy)
			{
				mb.mLive = true;
				Send(mb, "OnEnable");
			}
			else if (!mb.mEnabled && mb.mLive)
			{
				mb.mLive = false;
				Send(mb, "OnDisable");
			}
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (Object.Alive(obj))
				sDestroyQueue.Add((obj, Time.Exact + delay - 1e-6));
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.Alive(obj))
				return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy)
					Deactivate(go);
				DestroyTree(go);
				if (go.transform.mParent != null)
					go.transform.mParent.mChildren.Remove(go.transform);
			}
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				Disable(mb);
				if (mb != null && mb.mAwoken)
					Send(mb, "OnDestroy");
				c.mDestroyed = true;
				if (c.mGameObject != null)
					c.mGameObject.mComponents.Remove(c);
			}
			else if (obj is ScriptableObject)
			{
				Send(obj, "OnDisable");
				Send(obj, "OnDestroy");
				obj.mDestroyed = true;
			}
			else
				obj.mDestroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.mComponents.ToArray())
			{
				if (c is MonoBehaviour mb && mb.mAwoken && !mb.mDestroyed)
				{
					Coroutines.Stop(mb, x => true);
					Send(mb, "OnDestroy");
				}
			}
			foreach (Transform child in go.transform.mChildren.ToArray())
				DestroyTree(child.mGameObject);
			go.mDestroyed = true;
			foreach (Component c in go.mComponents)
				c.mDestroyed = true;
		}

		static void ProcessDestroyQueue()
		{
			if (sDestroyQueue.Count == 0)
				return;
			List<(Object obj, double due)> due = sDestroyQueue.FindAll(e => e.due <= Time.Exact);
			sDestroyQueue.RemoveAll(e => e.due <= Time.Exact);
			foreach (var e in due)
				DestroyNow(e.obj);
		}

		internal static AsyncOperation QueueLoad(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			sLoads.Add((name, additive, op));
			return op;
		}

		static void ProcessLoads()
		{
			while (sLoads.Count > 0)
			{
				var load = sLoads[0];
				sLoads.RemoveAt(0);
				LoadNow(load.name, load.additive);
				load.op.mDone = true;
			}
		}

		internal static void LoadNow(string name, bool additive)
		{
			if (!sScenes.TryGetValue(name, out Action build))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (!additive)
			{
				foreach (GameObject root in Roots())
					if (!root.mKeepOnLoad)
						DestroyNow(root);
				Time.sLevelLoadTime = Time.Exact;
			}
			int first = sScene.Count;
			sSuspend++;
			try
			{
				build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				sSuspend--;
			}
			List<GameObject> built = sScene.GetRange(first, sScene.Count - first);
			foreach (GameObject go in built)
				if (go.transform.mParent == null && go.mActiveSelf)
					Activate(go);
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				int count = sBehaviours.Count;
				for (int i = 0; i < count; i++)
				{
					MonoBehaviour mb = sBehaviours[i];
					if (mb.mStarted || !mb.mLive || mb.mDestroyed)
						continue;
					mb.mStarted = true;
					any = true;
					MethodInfo mi = Msg(mb, "Start");
					if (mi == null)
						continue;
					object r = Messages.Call(mi, mb, null);
					if (r is IEnumerator routine && !mb.mDestroyed && mb.mGameObject.activeInHierarchy)
						mb.StartCoroutine(routine);
				}
				if (!any)
					break;
			}
		}

		static void RunUpdates(int which)
		{
			int count = sBehaviours.Count;
			for (int i = 0; i < count; i++)
			{
				MonoBehaviour mb = sBehaviours[i];
				if (!mb.mLive || !mb.mStarted || mb.mDestroyed)
					continue;
				Action a = which == 0 ? mb.mFixedUpdate : which == 1 ? mb.mUpdate : mb.mLateUpdate;
				if (a != null)
					Messages.Call(a);
			}
		}

		internal static void Frame()
		{
			Time.Advance();
			Input.NewFrame();
			RunStarts();
			// When timeScale is above zero, FixedUpdate, the physics step and the fixed-phase
			// coroutines run exactly once per frame with Time.deltaTime, unlike Unity, which runs
			// them zero or more times per frame on its fixed timestep Time.fixedDeltaTime.
			if (Time.timeScale > 0f)
			{
				RunUpdates(0);
				Physics2D.Step(Time.deltaTime);
				Coroutines.Run(Coroutines.PhaseFixed);
			}
			RunUpdates(1);
			Invokes.Run();
			RunLater();
			Coroutines.Run(Coroutines.PhaseUpdate);
			RunUpdates(2);
			ProcessDestroyQueue();
			Coroutines.Run(Coroutines.PhaseEnd);
			ProcessDestroyQueue();
			ProcessLoads();
			sBehaviours.RemoveAll(b => b.mDestroyed);
			sScene.RemoveAll(g => g.mDestroyed);
		}

		static void RunLater()
		{
			Action[] due = sLater.ToArray();
			sLater.Clear();
			foreach (Action action in due)
			{
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		internal static void SendAll(string message, object value)
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray())
			{
				if (mb.mDestroyed || !mb.mGameObject.activeInHierarchy)
					continue;
				MethodInfo mi = Messages.FindMethod(mb.GetType(), message, value);
				if (mi != null)
					Messages.Call(mi, mb, value);
			}
		}

		internal static void Reset()
		{
			sSuspend = 0;
			sAssetMode = 0;
			// What goes may make new objects (a singleton reached from OnDisable): they go too.
			for (int pass = 0; pass < 10 && Roots().Count > 0; pass++)
				foreach (GameObject root in Roots())
					DestroyNow(root);
			sScene.Clear();
			sBehaviours.Clear();
			sDestroyQueue.Clear();
			sLoads.Clear();
			Coroutines.sAll.Clear();
			Invokes.Clear();
			sLater.Clear();
		}
	}
}
