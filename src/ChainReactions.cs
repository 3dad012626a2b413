/*
 * Runs a tutorial step on the board under this object: it dims every non-blue Boov, sets the match
 * minimum to the number of blue ones, and turns off power Boovs, spawning, powerups and special
 * moves. Two LevelManager events then move it forward, and each handler removes itself so it fires
 * only once. After the move has played, the next left click restores the saved settings and ends
 * the sequence.
 */
using System.Collections.Generic;

public class ChainReactions : FTUEGameplaySequenceBase
{
	private List<Boov> _boovs;
	private int _oldMinimumMatchCount;
	private bool _waitForClick = false;
	
	private void Start()
	{
		ShowGenericBanner("FTUE_ChainReactions".Localize(), "FTUE_MatchColorsWithPowerTiles".Localize(), 0f);
		
		// Only Boovs that are children of this object at Start are collected, and the same list is
		// set back to full alpha once the move begins.
		_boovs = new List<Boov>(gameObject.GetComponentsInChildren<Boov>());
		
		int blueBoovCount = 0;
		for (int i = 0; i < _boovs.Count; i++)
		{
			if (_boovs[i].Color == Boov.Colors.Blue)
			{
				blueBoovCount++;
			}
			else
			{
				_boovs[i].SetAlpha(0.5f);
			}
		}
		_oldMinimumMatchCount = LevelManager.Instance.MinimumMatchCount;
		// With four blue Boovs, for example, the minimum becomes 4. The old value is kept so
		// EndTutorial can put it back. If no Boov is blue, the minimum becomes 0.
		LevelManager.Instance.MinimumMatchCount = blueBoovCount;
		LevelManager.Instance.PreventPowerBoov = true;
		LevelManager.Instance.PreventSpawning = true;
		LevelManager.Instance.PreventActivatingSinglePowerBoov = true;
		LevelManager.Instance.PreventPowerupAndSpecialMoveHUD = true;
		LevelManager.Instance.PreventUsingSemiTransparentBoovs = true;
		
		if (LevelManager.Instance.CurrentCharacter != null)
		{
			LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = true;
		}
		
		LevelManager.Instance.OnMovePlaying += OnMovePlaying;
		LevelManager.Instance.OnMovePlayed += OnMovePlayed;
	}

	private void OnMovePlaying()
	{
		LevelManager.Instance.OnMovePlaying -= OnMovePlaying;
		
		// Once the move starts, further matching is blocked while spawning is allowed again to
		// refill the board.
		LevelManager.Instance.PreventMatching = true;
		LevelManager.Instance.PreventSpawning = false;
		for (int i = 0; i < _boovs.Count; i++)
		{
			_boovs[i].SetAlpha(1.0f);
		}
		
		ShowGenericBanner("FTUE_ScoreBig".Localize(), "FTUE_TheLongerChainTheHigherTheScore".Localize(), -200f);
	}
	
	private void OnMovePlayed()
	{
		LevelManager.Instance.OnMovePlayed -= OnMovePlayed;
		
		_waitForClick = true;
	}
	
	private void EndTutorial()
	{		
		LevelManager.Instance.PreventPowerBoov = false;
		LevelManager.Instance.PreventSpawning = false;
		LevelManager.Instance.PreventMatching = false;
		LevelManager.Instance.PreventActivatingSinglePowerBoov = false;
		LevelManager.Instance.PreventPowerupAndSpecialMoveHUD = false;
		LevelManager.Instance.PreventUsingSemiTransparentBoovs = false;
		
		if (LevelManager.Instance.CurrentCharacter != null)
		{
			LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = false;
		}
		LevelManager.Instance.MinimumMatchCount = _oldMinimumMatchCount;
		BannerManager.Instance.HideAllBanners();
		
		LevelManager.Instance.EndFTUESequence();
	}
	
	private void Update()
	{
		if (_waitForClick && UnityEngine.Input.GetMouseButtonDown(0))
		{
			EndTutorial();
		}
	}
}
