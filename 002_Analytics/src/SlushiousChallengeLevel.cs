using UnityEngine;

public class SlushiousChallengeLevel : BaseLevel
{
	private int _challengeNumber = -1;
	public int ChallengeNumber { get { return _challengeNumber; } }

	public void SetWorldMapInfo(int challengeNumber)
	{
		_challengeNumber = challengeNumber;
	}

	/// <summary>
	/// Carries the challenge number to the test variant, which the gate never numbered itself.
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
