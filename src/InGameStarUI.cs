/*
 * Fills a star icon by a ratio by moving the icon's top clip and the missing stroke's bottom clip
 * to the same value. When the ratio reaches exactly 1 from below, it pulses, plays a VFX 10 units
 * nearer on z and swaps to the full sprite. Dropping below 1 swaps back.
 */
using UnityEngine;

public class InGameStarUI : MonoBehaviour {
	public tk2dClippedSprite Icon;
	public tk2dClippedSprite MissingStroke;
	
	public PulseAnimator PulseAnimator;
	public string FilledStarVFXName;
	
	/// <summary>
	/// float.MinValue ensures the first SetRatio call always applies its clips.
	/// </summary>
	float _ratio = float.MinValue;
	
	
	public void SetRatio(float newRatio) {
		if (_ratio == newRatio) {
			return;
		}

		Icon.clipTopRight = new Vector2(1, newRatio);
		MissingStroke.clipBottomLeft = new Vector2(0, newRatio);
		
		if (_ratio < 1f && newRatio == 1f) {		
			PulseAnimator.Pulse();
			
			var t = transform;
			FXHelper.Instance.PlayInstantEffect(FilledStarVFXName, new Vector3(t.position.x, t.position.y, t.position.z - 10f), Quaternion.identity, null);
			Icon.SetSprite("StarSmall_Full");
		} else if (_ratio >= 1f && newRatio < 1f) {		
			Icon.SetSprite("StarSmall_Fill");
		}

		_ratio = newRatio;
	}
}
