/*
 * Introduces a timed level: it shows a banner and spawns a TimerUI with the level's time limit.
 * The timer then makes three 0.3-second moves, to the screen centre, to the score meter and beyond
 * it, before the FTUE sequence ends. A press made after the first second ends it early. A guard
 * flag makes EndTutorial run once, whichever path reaches it first.
 */
using System;
using System.Collections;
using UnityEngine;

public class TimeBasedLevel : FTUEGameplaySequenceBase
{
    /// <summary>
    /// Static, so the score meter position is measured once and reused by later instances; zero
    /// means not measured yet.
    /// </summary>
    private static Vector3 _scoreMeterPosition = Vector3.zero;

    private float _cumulatedDeltaTimeBeforeClose;
    
    private TimerUI _timerUI;
    private Transform _timerUICachedTransform;
    
    private bool _tutorialEnded;

    private void Start()
    {
        _genericBanner = ShowGenericBanner(SellariaLocalization.Instance.GetValue("FTUE_ThisLevelIsTimed"), SellariaLocalization.Instance.GetValue("FTUE_EarnTheScoreBeforeTimeRunsOut"));
        
        _timerUI = (Instantiate(Resources.Load("TimerUI", typeof(GameObject))) as GameObject).GetComponent<TimerUI>();
        TimeSpan totalTime = TimeSpan.FromSeconds(LevelManager.Instance.Level.TimeLimitValue);
        // Only minutes and seconds are shown: 90 seconds gives 01:30, and TimeSpan.Minutes drops
        // whole hours.
        _timerUI.TimerText.text = String.Format("{0:D2}:{1:D2}", totalTime.Minutes, totalTime.Seconds);
        _timerUI.TimerText.gameObject.SetActive (false);
        _timerUICachedTransform = _timerUI.transform;

        // Started by name so EndTutorial can stop it with the string overload.
        StartCoroutine("ShowTimerAnimation");
    }

    private void EndTutorial()
    {
        if (_tutorialEnded)
        {
            return;
        }

        StopCoroutine("ShowTimerAnimation");

        _tutorialEnded = true;
        Destroy(_timerUI.gameObject);

        BannerManager.Instance.HideAllBanners();
        LevelManager.Instance.EndFTUESequence();
    }

    private void Update()
    {
        // The time is added after the check, so a press in the first second is ignored.
        if (Input.GetMouseButton(0) && _cumulatedDeltaTimeBeforeClose > 1f)
        {
            EndTutorial();
        }
        _cumulatedDeltaTimeBeforeClose += Time.deltaTime;
        
    }

    private IEnumerator ShowTimerAnimation()
    {
        yield return null;

        // The meter is shown for one frame so its position can be read, then the top elements are
        // hidden again.
        if (_scoreMeterPosition == Vector3.zero)
        {
            GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.Normal);
            yield return null;
            _scoreMeterPosition = GameHUD.Instance.ScoreMeter.transform.position;
            GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.None);
        }
        
        // Waits until the loading animation has finished.
        while (Loading.Instance.LoadingAnimationRatio != 0f)
        {
            yield return null;
        }
        
        // from off screen to center
        Vector3 end = LevelManager.Instance.UICamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.6f, 0f));
        end = new Vector3(end.x, end.y, -50f);
        // The start sits at the score meter's height: e.g. centre y 1 and meter y 4 give an offset
        // of 3, so the timer moves from 4 to 1, back to 4, then on to 7.
        float offScreenOffset = _scoreMeterPosition.y - end.y;
        Vector3 start = end + new Vector3(0f, offScreenOffset, 0f);

        float elapsedTime = 0f;
        float ratio = 0f;

        while (elapsedTime < 0.3f)
        {
            // Unscaled time keeps the tween running at any time scale, and the clamp caps how far
            // one long frame can advance it.
            elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
            ratio = elapsedTime / 0.3f;
            _timerUICachedTransform.position = Vector3.Lerp(start, end, ratio);

            // The text appears once the move is 80 percent done; the icon eases in past 70 percent
            // of the second move.
            if (ratio >= 0.8f)
            {
                _timerUI.TimerText.gameObject.SetActive (true);
                _timerUI.TextAnimator.EaseIn();
            }

            yield return null;
        }

        // wait a bit
        yield return new WaitForSeconds(0.8f);

        // from center to score meter
        start = end;
        end = new Vector3(_scoreMeterPosition.x, _scoreMeterPosition.y, -50f);

        elapsedTime = 0f;
        ratio = 0f;

        while (elapsedTime < 0.3f)
        {
            elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
            ratio = elapsedTime / 0.3f;
            _timerUICachedTransform.position = Vector3.Lerp(start, end, ratio);

            if (ratio >= 0.7f)
            {
                _timerUI.IconAnimator.EaseIn();
            }

            yield return null;
        }

        // wait a bit
        yield return new WaitForSeconds(1.5f);

        // from score meter off screen
        start = end;
        end = start + new Vector3(0f, offScreenOffset, 0f);

        elapsedTime = 0f;
        ratio = 0f;

        while (elapsedTime < 0.3f)
        {
            elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
            ratio = elapsedTime / 0.3f;
            _timerUICachedTransform.position = Vector3.Lerp(start, end, ratio);

            yield return null;
        }

        EndTutorial();
    }
}
