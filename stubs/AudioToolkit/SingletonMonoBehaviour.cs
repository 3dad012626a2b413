// Stand-in for the audio toolkit's SingletonMonoBehaviour<T>: tells whether a live component of type T exists.
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	public static bool DoesInstanceExist()
	{
		return FindObjectOfType(typeof(T)) != null;
	}
}
