/*
 * Holds inspector references to a timer's text and to the animators for its icon and its text.
 */
using UnityEngine;

public class TimerUI : MonoBehaviour 
{
	public UIAnimator IconAnimator;
	
	public UIAnimator TextAnimator;
	
	public tk2dTextMesh TimerText;
}
