using UnityEngine;

/// <summary>
/// The gate popup's challenge view: names the challenge that is open at the gate the player stands at and plays it
/// as a level.
/// </summary>
public class SlushiousChallengePopup : View
{
	public tk2dTextMesh SlushiousTitle;
	public GameObject PlayButton;

	private SlushiousChallengeLevel _challenge;

	protected override void OnShow()
	{
		base.OnShow();
		_challenge = GetOpenChallenge();
		PlayButton.SetActive(_challenge != null);

		if (_challenge != null)
		{
			SlushiousTitle.text = _challenge.Title;
		}
	}

	/// <summary>
	/// The first challenge of the current gate that is reached and not completed yet; null when the next one still waits.
	/// </summary>
	private SlushiousChallengeLevel GetOpenChallenge()
	{
		ProgressionGate gate = WorldMap.Instance.GetGateById(HomePlayerProfile.Progression.ProgressionGateId);
		if (gate == null)
		{
			return null;
		}

		for (int i = 0; i < gate.Challenges.Count; i++)
		{
			if (HomePlayerProfile.Progression.IsSlushiousChallengeUnlocked(i) && !HomePlayerProfile.Progression.IsSlushiousChallengeCompleted(i))
			{
				return gate.Challenges[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Plays the challenge as any level is played: it needs a life to start, else the lives store opens.
	/// </summary>
	private void OnPlayClicked()
	{
		if (_challenge == null)
		{
			return;
		}

		if (HomePlayerProfile.Player.HasEnoughLives(1))
		{
			GameFlowManager.Instance.SelectedLevel = _challenge;
			Close();
			GameFlowManager.Instance.EnterSelectedLevel();
		}
		else
		{
			ViewManager.Instance.ShowView("BuyLivesMenu");
		}
	}
}
