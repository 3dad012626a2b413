/*
 * Shows the time left as MM:SS each frame, read from the level's time-limit restriction or from a
 * manual override. When the time left jumps up, the gained amount is held back and released one
 * second per IncrementFrequency interval, with a sound each step and one effect per gain, so the
 * label climbs gradually. Start deactivates the object for levels without a time limit, and Reset
 * clears the counting state on restart.
 */
using System;
using UnityEngine;

/// <summary>
/// Displays the remaining time in the HUD and countdown every second
/// </summary>
public class GameTimer : MonoBehaviour
{
    /// <summary>
    /// The label that shows the time remaining
    /// </summary>
    public tk2dTextMesh TimeLabel;

    /// <summary>
    /// Game clock counter will be slowed down as each time is gained
    /// </summary>
    public float IncrementFrequency = 0.03f;
    
    public int ShowCounterVFXTimeCount = 10;

    /// <summary>
    /// How much time to subtract
    /// </summary>
    TimeSpan _timeToSubtract = TimeSpan.Zero;

    /// <summary>
    /// Starting at MaxValue means the first reading can never count as a gain.
    /// </summary>
    TimeSpan _previousTimespan = TimeSpan.MaxValue;

    private TimeLimit _cachedTimeRestriction = null;
	
	private float _timeSinceTimeToSubstractDecremented = 0.0f;

    public Transform MoreMovesVFXSpwnPoint;
    
    bool _timerVFXUsed;
    
    void Start()
    {
        if (LevelManager.Instance.Level.Restriction is TimeLimit)
        {
            _cachedTimeRestriction = LevelManager.Instance.Level.Restriction as TimeLimit;
        }

        if (_cachedTimeRestriction == null)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Check and update the UI if required
    /// </summary>
    void Update()
    {
        TimeSpan t;
        // A manual override replaces the restriction's reading and drops any held-back gain.
        if (LevelManager.Instance.TimeOrMovesLeftComponent != null && LevelManager.Instance.TimeOrMovesLeftComponent.SetTimerOrMoveCounterManually)
        {
            t = TimeSpan.FromSeconds(LevelManager.Instance.TimeOrMovesLeftComponent.TimeLeftManualOverride);
            _timeToSubtract = TimeSpan.Zero;
        }
        else
        {
			t = TimeSpan.FromSeconds(_cachedTimeRestriction.TimeLeft);
			if(t>_previousTimespan)
			{
				// Example: previous 00:40, now 00:55 holds back 15 seconds, so the label shows
				// 00:41, 00:42 and so on up to 00:55.
				_timeToSubtract = t-_previousTimespan;
				// Priming the elapsed time makes the first second release in this same frame.
				_timeSinceTimeToSubstractDecremented = IncrementFrequency;
			}
		}
		
		_previousTimespan = t;


        if (_timeToSubtract > TimeSpan.Zero)
        {
            _timeSinceTimeToSubstractDecremented += Time.deltaTime;

            if (_timeSinceTimeToSubstractDecremented >= IncrementFrequency)
            {
                if (!_timerVFXUsed)
                {
                    _timerVFXUsed = true;

                    if (MoreMovesVFXSpwnPoint != null)
                    {
                        FXHelper.Effect effect = FXHelper.Instance.GetOrCreateEffect("CounterExtraTime", false);

                        effect.CachedTransform.parent = MoreMovesVFXSpwnPoint;

                        FXHelper.Instance.PlayInstantEffect(effect, MoreMovesVFXSpwnPoint.position, MoreMovesVFXSpwnPoint.rotation, null);
                    }
                }

                _timeSinceTimeToSubstractDecremented = 0;
                _timeToSubtract -= TimeSpan.FromSeconds(1);

                // Once the held-back time is used up, the flag clears so the next gain plays the
                // effect again.
                if (_timeToSubtract.TotalSeconds < double.Epsilon)
                {
                    _timerVFXUsed = false;
                }

                AudioController.Play("sfx_ui_counter_time_add");
            }

            // Subtracting what is still held back keeps the label at the pre-gain value while
            // counting up.
            t -= _timeToSubtract;
        }

        string newText = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);

        if (TimeLabel.text != newText)
        {
            TimeLabel.text = newText;
            
            // Countdown sounds only fire when nothing is held back, so counting up stays silent
            // apart from its own sound.
            if(_timeToSubtract == TimeSpan.Zero){
                PlayTimerSound(t);
            }
        }
    }

    /// <summary>
    /// Sounds play only in the last minute: a cue at 30 seconds, ticks from 10 down to 1, and a
    /// bell at zero, since zero is checked before the tick range.
    /// </summary>
    void PlayTimerSound(TimeSpan t)
    {
        if (t.Minutes == 0)
        {
            if (t.Seconds == 30)
            {
                AudioController.Play("sfx_ui_timer_30seconds");
            }
            else if (t.Seconds == 0)
            {
                AudioController.Play("sfx_ui_timer_bell");
            }
            else if (t.Seconds <= 10)
            {
                AudioController.Play("sfx_ui_timer_second");
            }
        }
    }

    /// <summary>
    /// Called every time the game restarts
    /// </summary>
    public void Reset()
    {
        _timeToSubtract = TimeSpan.Zero;
        // MaxValue again, so the first reading after a restart is not treated as a gain.
        _previousTimespan = TimeSpan.MaxValue;
		_timeSinceTimeToSubstractDecremented = 0.0f;
	}

}
