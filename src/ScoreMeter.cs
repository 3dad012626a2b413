using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The component that displays the player's score
/// </summary>
public class ScoreMeter : MonoBehaviour
{
    public enum ScoreState
    {
        Hidden,
        EasingIn,
        Shown,
        EasingOut
    }

    public List<InGameStarUI> Stars;
    
    /// <summary>
    /// Score label under the stars
    /// </summary>
    public tk2dTextMesh ScoreLabel;


    /// <summary>
    /// The speed at which the meter gets to the actualy score
    /// </summary>
    public float ReachScoreSpeed = 5;

    /// <summary>
    /// The time to wait with bonus before starting to reach the score
    /// </summary>
	public float ReachScoreDelay = 1;
	

    /// <summary>
    /// Backgrounds of the score meter
    /// </summary>
    public tk2dBaseSprite Background1;
    public tk2dBaseSprite Background2;
    public tk2dBaseSprite Background3;
    public tk2dBaseSprite Background4;

    /// <summary>
    /// Normal color of the background of the score meter
    /// </summary>
    public Color BackgroundColorNormal = new Color(9.0F / 255.0F, 28.0F / 255.0F, 46.0F / 255.0F);

    /// <summary>
    /// The color when the restriction is critical and the score meter starts pulsing to warn the player
    /// </summary>
    public Color BackgroundColorCritical = new Color(247.0F / 255.0F, 0.0F / 255.0F, 254.0F / 255.0F);

    /// <summary>
    /// Speed at which the background pules when critical
    /// </summary>
    public float CriticalPulseSpeed = 1.0f;


    /// <summary>
    /// Animator firing pulses when the score changes
    /// </summary>
    public PulseAnimator ScorePulseAnimator;


    /// <summary>
    /// The score currently shown
    /// </summary>
    int _currentScore = -1;

    // The total score to reach
    int _scoreToReach;


    // The BaseLevel instance
    BaseLevel _level;

    // The remaining delay before the meter starts reaching the score
    float _currentDelay;
    
    // Elapsed time at pulse effect
    float _elapsedTimeCriticalPulse = 0;

    /// <summary>
    /// Class initializer
    /// </summary>
    /// <param name="level">A level to initialize</param>
    public void Init(BaseLevel level)
    {
        _level = level;
        _elapsedTimeCriticalPulse = 0;

        // Score and stars are only shown for levels with exactly three star thresholds; the stars
        // are indexed against those thresholds.
        if (_level.StarRatingRequirements.Count != 3)
        {
            ScoreLabel.gameObject.SetActive(false);

            foreach (InGameStarUI star in Stars)
            {
                star.gameObject.SetActive(false);
            }
	
        }
    }

    public int Score
    {
        set
        {
            // A rise that starts from rest waits ReachScoreDelay before counting; rises during a
            // count keep counting with no new delay.
            if (_currentDelay <= 0 && _scoreToReach == _currentScore && value > _currentScore)
            {
                _currentDelay = ReachScoreDelay;
            }
            else if (value < _currentScore)
            {
                // A drop skips the delay so the meter falls straight to the new value.
                _currentDelay = 0;
            }


            if (_level.StarRatingRequirements.Count == 3)
            {
                _scoreToReach = value;
            }
            else
            {
                // Without three thresholds the target is pinned to 0, so the meter never counts
                // up.
                _scoreToReach = 0;
            }

        }
    }

    void Update()
    {
        UpdateBackgroundColor();

        // Nothing to do once the shown score equals the target; the background colour is still
        // updated above.
        if (_scoreToReach == _currentScore) return;

        if (_currentDelay > 0)
        {
            _currentDelay -= Time.deltaTime;
            return;
        }

        UpdateScoreAndStars();
    }

    void UpdateBackgroundColor()
    {
        Color newColor = BackgroundColorNormal;

        // Pulses between the two colours while the restriction is critical; the phase restarts
        // from the normal colour each time it becomes critical.
        if (LevelManager.Instance.Level.Restriction.IsCritical())
        {
            float pulse = Mathf.PingPong(_elapsedTimeCriticalPulse, 1);

            newColor = Color.Lerp(BackgroundColorNormal, BackgroundColorCritical, pulse);

            _elapsedTimeCriticalPulse += Time.deltaTime * CriticalPulseSpeed;
        }
        else
        {
            _elapsedTimeCriticalPulse = 0;
        }

        if (Background1.color != newColor)
        {
            Background1.color = newColor;
            Background2.color = newColor;
            Background3.color = newColor;
            Background4.color = newColor;
        }
    }
    void UpdateScoreAndStars()
    {
        var previousScore = _currentScore;

        if (_scoreToReach > _currentScore)
        {
            // Ceil keeps each step at least 1 point so the count cannot stall short of the target,
            // e.g. 100 to 1000 at speed 5 and 0.02s per frame moves to 190.
            _currentScore = (int)Mathf.Ceil(Mathf.Lerp(_currentScore, _scoreToReach, ReachScoreSpeed * Time.deltaTime));
        }
        else
        {
            // Going down jumps straight to the target instead of animating.
            _currentScore = _scoreToReach;
        }
		
        // Update the stars
        if (_level.StarRatingRequirements.Count == 3)
        {
            for (int i = 0; i < Stars.Count; i++)
            {
                float ratio = 0;

                if (_currentScore >= _level.StarRatingRequirements[i])
                {
                    ratio = 1;
                }
                else
                {
                    // Each star fills over the range from the previous threshold to its own, e.g.
                    // thresholds 100, 300, 600 at score 200 fill star two half way.
                    int previousThreshold = i == 0 ? 0 : _level.StarRatingRequirements[i - 1];
                    int threshold = _level.StarRatingRequirements[i];
                    ratio = Mathf.InverseLerp(previousThreshold, threshold, _currentScore);
                }

                Stars[i].SetRatio(ratio);
            }
            
            // Label and pulse only refresh when the shown score actually changed this frame.
            if(_currentScore != previousScore)
            {
                ScorePulseAnimator.Pulse();

                ScoreLabel.text = string.Format(SellariaLocalization.Instance.GetValue("Points_Short"), SellariaLocalization.Instance.GetFormattedInt(_currentScore));

                ScoreLabel.Commit();
            }
        }
    }
}
