// Stand-in for UnityEngine.Coroutine, with the scheduler that steps coroutines at their frame phase.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal string mMethod;
		internal IEnumerator mRoot;
		internal List<IEnumerator> mStack = new List<IEnumerator>();
		internal object mWait;
		internal double mUntil;
		internal int mYieldFrame;
		internal int mYieldPhase;
		internal bool mDone;

		internal Coroutine() { }
	}

	internal static class Coroutines
	{
		internal const int PhaseFixed = 1, PhaseUpdate = 2, PhaseEnd = 3;
		internal static List<Coroutine> sAll = new List<Coroutine>();
		internal static int sPhase = PhaseUpdate;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			// A null routine is logged as an error and gives null here, whereas Unity's
			// StartCoroutine throws a NullReferenceException for it.
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: the routine is null");
				return null;
			}
			if (!Object.Alive(owner) || owner.gameObject.mIsAsset || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.mOwner = owner;
			c.mMethod = method;
			c.mRoot = routine;
			c.mStack.Add(routine);
			sAll.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in sAll)
				if (c.mOwner == (object)owner && !c.mDone && match(c))
					c.mDone = true;
		}

		static void Step(Coroutine c)
		{
			c.mWait = null;
			while (!c.mDone)
			{
				IEnumerator top = c.mStack[c.mStack.Count - 1];
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c.mDone = true;
					return;
				}
				if (c.mDone)
					return;
				if (!moved)
				{
					c.mStack.RemoveAt(c.mStack.Count - 1);
					if (c.mStack.Count == 0)
					{
						c.mDone = true;
						ResumeWaiting(c);
					}
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					c.mStack.Add(nested);
					continue;
				}
				c.mWait = y;
				c.mYieldFrame = Time.frameCount;
				c.mYieldPhase = sPhase;
				if (y is WaitForSeconds w)
					c.mUntil = Time.Exact + w.mSeconds - 1e-6;
				else if (y is WaitForSecondsRealtime r)
					c.mUntil = Time.ExactUnscaled + r.mSeconds - 1e-6;
				return;
			}
		}

		// A coroutine waiting on one that just ended goes on at once, as in Unity.
		static void ResumeWaiting(Coroutine ended)
		{
			foreach (Coroutine c in sAll.ToArray())
				if (c.mWait == ended && !c.mDone && Object.Alive(c.mOwner))
					Step(c);
		}

		static bool Ready(Coroutine c, int phase)
		{
			object w = c.mWait;
			int frame = Time.frameCount;
			if (w is WaitForEndOfFrame)
				return phase == PhaseEnd && (c.mYieldFrame < frame || c.mYieldPhase < PhaseEnd);
			if (w is WaitForFixedUpdate)
				return phase == PhaseFixed && (c.mYieldFrame < frame || c.mYieldPhase < PhaseFixed);
			if (phase != PhaseUpdate || c.mYieldFrame >= frame)
				return false;
			if (w is WaitForSeconds)
				return Time.Exact >= c.mUntil;
			if (w is WaitForSecondsRealtime)
				return Time.ExactUnscaled >= c.mUntil;
			if (w is Coroutine child)
				return child.mDone;
			if (w is AsyncOperation op)
				return op.isDone;
			if (w is WWW www)
				return www.isDone;
			return true;
		}

		internal static void Run(int phase)
		{
			sPhase = phase;
			int count = sAll.Count;
			for (int i = 0; i < count; i++)
			{
				Coroutine c = sAll[i];
				if (c.mDone)
					continue;
				if (!Object.Alive(c.mOwner))
				{
					c.mDone = true;
					continue;
				}
				if (Ready(c, phase))
					Step(c);
			}
			sAll.RemoveAll(x => x.mDone);
			sPhase = PhaseUpdate;
		}
	}
}
