/*
 * Empty hooks that UIAnimator calls; subclasses override them to animate.
 */
using UnityEngine;

[System.Serializable]
public class BaseUIAnimation : MonoBehaviour
{
	public virtual void UpdateAnimation(UIAnimator uiAnimator, float animationTime)
	{
		
	}
	
	public virtual void Reset()
	{
		
	}
}
