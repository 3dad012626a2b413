using UnityEngine;

/// <summary>
/// One reward around the wheel: its icon and quantity, eased in when revealed and lit while the
/// selector is on it.
/// </summary>
public class WheelOfSmekRewardSlot : MonoBehaviour
{
	public tk2dSprite IconSprite;
	public tk2dTextMesh QuantityTextMesh;
	public GameObject SelectedHighlight;
	public EaseInEaseOutAnimator ContentAnimator;

	private string _icon;

	public string Icon
	{
		get { return _icon; }
		set
		{
			_icon = value;
			IconSprite.SetSprite(value);
		}
	}

	public string QuantityText
	{
		get { return QuantityTextMesh.text; }
		set { QuantityTextMesh.text = value; }
	}

	public bool Selected
	{
		set { SelectedHighlight.SetActive(value); }
	}

	private void Awake()
	{
		SelectedHighlight.SetActive(false);
	}

	public void Reveal()
	{
		ContentAnimator.EaseIn();
	}

	public void Hide()
	{
		SelectedHighlight.SetActive(false);
		ContentAnimator.EaseOut();
	}
}
