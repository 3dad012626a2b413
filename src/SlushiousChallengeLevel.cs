/*
 * Adds a challenge number, set by its gate from list order, to a base level, and uses that number
 * to choose a localized menu title.
 */
using UnityEngine;

public class SlushiousChallengeLevel : BaseLevel
{
	private int _challengeNumber = -1;
	public int ChallengeNumber { get { return _challengeNumber; } }

	/// <summary>
	/// The title the menus show for the challenge: its own name for the first three, else the generic one.
	/// </summary>
	public string Title
	{
		get
		{
			// Any number outside 1 to 3, including the unset -1, falls to the generic title.
			switch (_challengeNumber)
			{
				case 1:
					return SellariaLocalization.Instance.GetValue("Progression_Slushious_GrapeEscape");
				case 2:
					return SellariaLocalization.Instance.GetValue("Progression_Slushious_TangerineTwist");
				case 3:
					return SellariaLocalization.Instance.GetValue("Progression_Slushious_LimeSensation");
				default:
					return SellariaLocalization.Instance.GetValue("Progression_Slushious_Title");
			}
		}
	}

	public void SetWorldMapInfo(int challengeNumber)
	{
		_challengeNumber = challengeNumber;
	}

	/// <summary>
	/// Copies the challenge number onto the A/B variant when one exists, so its Title matches this
	/// instance's. Otherwise returns this instance.
	/// </summary>
	public override BaseLevel GetABTestingInstance()
	{
		base.GetABTestingInstance();

		if (_currentAbTestingInstance != null)
		{
			SlushiousChallengeLevel level = _currentAbTestingInstance as SlushiousChallengeLevel;
			level._challengeNumber = _challengeNumber;
			return _currentAbTestingInstance;
		}
		
		return this;
	}
}
