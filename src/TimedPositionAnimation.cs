/*
 * Moves a transform's local position in a straight line from StartLocalPosition to
 * EndLocalPosition as progress goes from 0 to 1.
 */
using UnityEngine;

public class TimedPositionAnimation : TimedAnimation 
{
	
	public Transform	Transform;
	
	public Vector3 StartLocalPosition;
	
	public Vector3 EndLocalPosition;
	
	protected override void UpdateAnim(float animationPercentage)
	{
		Transform.localPosition = Vector3.Lerp(StartLocalPosition, EndLocalPosition, animationPercentage);
	}
}
