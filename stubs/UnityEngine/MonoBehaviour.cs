// Stand-in for UnityEngine.MonoBehaviour: script messages (run by Lifecycle), coroutines and Invoke timers.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken;
		internal bool mStarted;
		internal bool mLive;
		internal Action mUpdate;
		internal Action mLateUpdate;
		internal Action mFixedUpdate;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutines.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo mi = Messages.FindMethod(GetType(), methodName, value);
			if (mi == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object result = mi.GetParameters().Length == 0 ? mi.Invoke(this, null) : mi.Invoke(this, new object[] { value });
			return Coroutines.Start(this, result as IEnumerator, methodName);
		}

		public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.mMethod == methodName); }

		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.mRoot == routine); }

		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }

		public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

		public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate) { Invokes.Add(this, methodName, time, repeatRate); }

		public void CancelInvoke() { Invokes.Cancel(this, null); }

		public void CancelInvoke(string methodName) { Invokes.Cancel(this, methodName); }
	}
}
