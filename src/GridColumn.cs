using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One column of a fixed-grid level: its pieces from the bottom up. A removal marks the column as
/// changed for that frame and the next, so every piece's LateUpdate sees it and looks up its new
/// index.
/// </summary>
public class GridColumn : MonoBehaviour
{
	private List<Boov> _boovs = new List<Boov>();
	private int _changeFrame = -2;

	public bool ChangeHappenedInColumn
	{
		get { return Time.frameCount - _changeFrame <= 1; }
	}

	public void AddBoov(Boov boov)
	{
		_boovs.Add(boov);
	}

	public void RemoveBoov(Boov boov)
	{
		if (_boovs.Remove(boov))
		{
			_changeFrame = Time.frameCount;
		}
	}

	public int GetCount()
	{
		return _boovs.Count;
	}

	/// <summary>
	/// Null for an index outside the column, e.g. -1 below the first piece.
	/// </summary>
	public Boov GetBoovAtIndex(int index)
	{
		if (index < 0 || index >= _boovs.Count)
		{
			return null;
		}
		return _boovs[index];
	}

	public int GetBoovIndex(Boov boov)
	{
		return _boovs.IndexOf(boov);
	}
}
