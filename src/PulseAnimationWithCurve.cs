/*
 * Each frame scales the Transform uniformly in x and y by the curve's value at the current game
 * time, or unscaled time if chosen, keeping z at 1; any repeat comes from the curve's wrap mode.
 */
using UnityEngine;

public class PulseAnimationWithCurve : MonoBehaviour
{

	public AnimationCurve AnimationCurve;

	public Transform Transform;

	public bool UnscaledTime = false;


	private void Update()
	{
		float time = (UnscaledTime) ? Time.unscaledTime : Time.time;
		float value = AnimationCurve.Evaluate(time);
		Transform.localScale = new Vector3(value, value, 1);
	}
}
