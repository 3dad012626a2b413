/*
 * Shows an "x" multiplier badge that only rises while shown. SetMultiplier ignores 1, challenge
 * levels and values not above the current one. Otherwise it waits the score meter's delay, then
 * sets the text and scale and eases the badge in. Easing out resets the stored multiplier to 1.
 */
using System.Collections;
using UnityEngine;

public class ScoreMultiplier : MonoBehaviour
{
    public EaseInEaseOutAnimator EaseInEaseOut;
	
	public PulseAnimator Pulse;
	
	public tk2dTextMesh Text;

    private int _multiplier = 1;
	
	void Awake()
	{
		EaseInEaseOut.OnEasingOut = OnEasingOut;
	}
	
	void OnEasingOut()
	{
		_multiplier = 1;
	}
	
	public void SetMultiplier(int multiplier)
	{
		// Don't do anything if the requested multiplier is 1.
		if (multiplier == 1)
			return;
		
		if (LevelManager.Instance.Level is SlushiousChallengeLevel)
			return;
		
		if (multiplier > _multiplier)
		{
			_multiplier = multiplier;

			StopCoroutine("ChangeMultiplier");
			StartCoroutine(ChangeMultiplier(multiplier));
		}
	}
	
	IEnumerator ChangeMultiplier(int multiplier)
	{
		yield return new WaitForSeconds(GameHUD.Instance.ScoreMeter.ReachScoreDelay);

        Text.text = "x" + SellariaLocalization.Instance.GetFormattedInt(multiplier);

        EaseInEaseOut.SetOriginalLocalScale(GetLocalScale(multiplier));

        EaseInEaseOut.EaseIn();
	}

    public Vector3 GetLocalScale(int multiplier)
    {
        float scale = 1.0f;
        // A multiplier of 2 scales to 1.2 and 3 or more to 1.4. Any other value keeps 1.
        if (multiplier == 2)
        {
            scale = 1.2f;
        }
        else if (multiplier >= 3)
        {
            scale = 1.4f;
        }

        return new Vector3(scale, scale, scale);
    }
}
