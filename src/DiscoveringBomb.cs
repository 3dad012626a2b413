using UnityEngine;

/// <summary>
/// Introduces bombs: the hand points at the first bomb of the tutorial's board under a banner, and
/// a tap after one second ends the tutorial.
/// </summary>
public class DiscoveringBomb : FTUEGameplaySequenceBase
{
	private float _cumulatedDeltaTimeBeforeClose;
	private bool _tutorialEnded;

	private void Start()
	{
		ShowGenericBanner("FTUE_Bomb".Localize(), "FTUE_Bomb_Desc".Localize());

		foreach (LevelObject levelObject in LevelManager.Instance.Objects)
		{
			Bomb bomb = levelObject as Bomb;
			if (bomb != null && bomb.IsBomb())
			{
				ShowPointHand(GetPositionInUICoordinates(bomb), 230f);
				break;
			}
		}
	}

	private void Update()
	{
		// Taps during the first second are ignored, so a touch left over from loading does not
		// dismiss the tutorial.
		if (Input.GetMouseButtonDown(0) && _cumulatedDeltaTimeBeforeClose > 1f)
		{
			EndTutorial();
		}
		_cumulatedDeltaTimeBeforeClose += Time.deltaTime;
	}

	private void EndTutorial()
	{
		if (_tutorialEnded)
		{
			return;
		}
		_tutorialEnded = true;

		DestroyHand();
		BannerManager.Instance.HideAllBanners();
		LevelManager.Instance.EndFTUESequence();
	}
}
