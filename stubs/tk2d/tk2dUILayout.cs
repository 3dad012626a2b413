// Stands in for the 2D Toolkit asset's tk2dUILayout: a box given by its local bounds (bMin, bMax); setting them raises
// OnReshape with the changes.
using System;
using UnityEngine;

public class tk2dUILayout : MonoBehaviour
{
	public Vector3 bMin = Vector3.zero;
	public Vector3 bMax = Vector3.zero;

	public event Action<Vector3, Vector3> OnReshape;

	public Vector3 GetMinBounds()
	{
		return bMin;
	}

	public Vector3 GetMaxBounds()
	{
		return bMax;
	}

	public void SetBounds(Vector3 pMin, Vector3 pMax)
	{
		Vector3 dMin = pMin - bMin;
		Vector3 dMax = pMax - bMax;
		bMin = pMin;
		bMax = pMax;
		if (OnReshape != null)
		{
			OnReshape(dMin, dMax);
		}
	}
}
