// Stands in for the 2D Toolkit asset's tk2dUIProgressBar: keeps its progress Value (0..1).
using UnityEngine;

public class tk2dUIProgressBar : MonoBehaviour
{
	float _value;

	public float Value
	{
		get { return _value; }
		set { _value = Mathf.Clamp01(value); }
	}
}
