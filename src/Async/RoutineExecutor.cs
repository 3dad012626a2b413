using System.Collections;
using UnityEngine;

namespace Async
{
	/// <summary>
	/// Runs coroutines for code that is not a MonoBehaviour, on one hidden object kept across
	/// scene loads.
	/// </summary>
	public class RoutineExecutor : MonoBehaviour
	{
		private static RoutineExecutor sInstance;

		public static YieldInstruction StartRoutine(IEnumerator routine)
		{
			if (sInstance == null)
			{
				GameObject host = new GameObject("RoutineExecutor");
				DontDestroyOnLoad(host);
				sInstance = host.AddComponent<RoutineExecutor>();
			}
			return sInstance.StartCoroutine(routine);
		}
	}
}
