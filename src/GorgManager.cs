/*
 * Tracks which Gorg ships are still alive, as a list that callers add to and remove from. Instance
 * creates its own host object on first use, and Reset empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lazily created singleton that keeps the Gorg ships still alive in the level.
/// </summary>
public class GorgManager : MonoBehaviour
{
	private static GorgManager _sInstance;

	private List<Gorg> _aliveGorgs = new List<Gorg>();

	public static GorgManager Instance
	{
		get
		{
			if (_sInstance == null)
			{
				GameObject go = new GameObject(typeof(GorgManager).ToString());
				_sInstance = go.AddComponent<GorgManager>();
			}
			return _sInstance;
		}
	}

	/// <summary>
	/// Tells whether the manager exists without creating one, which reading Instance would do.
	/// </summary>
	public static bool VerifyInstance()
	{
		return _sInstance != null;
	}

	public void AddGorgToAliveList(Gorg gorg)
	{
		// A ship added twice is kept only once.
		if (!_aliveGorgs.Contains(gorg))
		{
			_aliveGorgs.Add(gorg);
		}
	}

	public void RemoveGorgFromAliveList(Gorg gorg)
	{
		_aliveGorgs.Remove(gorg);
	}

	public void Reset()
	{
		_aliveGorgs.Clear();
	}
}
