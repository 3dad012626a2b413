/*
 * Drops the object vertically in local space from StartPositionY to FinalPositionY after an
 * optional Delay, using unscaled time. It then calls the callback and animates
 * BouncingContainerTransform's y scale along BouncingCurve. If the TransitionSlideToTop on the
 * same GameObject is still running, it is stopped first and the drop resumes from the object's
 * current height.
 */
using System;
using System.Collections;
using UnityEngine;

public class TransitionSlideFromTop : TransitionEffect
{
  #region Inspector variables
  public float StartPositionY;
  public float FinalPositionY;
  public float Duration;
  public float Delay;

  public Transform BouncingContainerTransform;
  public AnimationCurve BouncingCurve;
  #endregion

  #region Private variables
  private Transform _cachedTransform;
  private TransitionSlideToTop _closeTransition;

  private Action _currentCallback;
  #endregion

  private void Awake()
  {
    _cachedTransform = transform;

    _closeTransition = GetComponent<TransitionSlideToTop>();
  }

  public override void StartEffect(Action callback = null)
  {
    gameObject.SetActive(true);

    _currentCallback = callback;

    // Started by name so StopEffect can stop it with StopCoroutine("SlideFromTop").
    StartCoroutine("SlideFromTop");
  }

  public void StopEffect()
  {
    if (_isAnimating)
    {
      StopCoroutine("SlideFromTop");

      _isAnimating = false;
    }
  }

  private IEnumerator SlideFromTop()
  {
    _isAnimating = true;

    Vector3 endPosition = new Vector3(_cachedTransform.localPosition.x, FinalPositionY, _cachedTransform.localPosition.z);
    Vector3 startPosition = new Vector3(endPosition.x, StartPositionY, endPosition.z);

    float ratio = 0;

    if (_closeTransition != null &&
        _closeTransition.IsAnimating)
    {
      _closeTransition.StopEffect();

      // Fraction of the drop already covered: start 800, end 0 and current 200 give 600 / 800 =
      // 0.75.
      ratio = Mathf.Abs((_cachedTransform.localPosition.y - startPosition.y) / (endPosition.y - startPosition.y));
    }

    // The delay is waited out even when resuming an interrupted slide.
    for (float elapsedTime = 0; elapsedTime < Delay; elapsedTime += Time.unscaledDeltaTime)
    {
      yield return null;
    }

    while (ratio < 1)
    {
      ratio += Time.unscaledDeltaTime / Duration;

      _cachedTransform.localPosition = Vector3.Lerp(startPosition, endPosition, ratio);

      yield return null;
    }
    
    // IsAnimating clears and the callback fires before the bounce, so the bounce is not reported
    // as animating and StopEffect cannot stop it.
    _isAnimating = false;

    if (_currentCallback != null)
    {
      _currentCallback();
    }

    float bounceAnimTime = 0;
    // The bounce lasts until the time of BouncingCurve's last key.
    float timeLimit = BouncingCurve.keys[BouncingCurve.length - 1].time;

    while (bounceAnimTime < timeLimit)
    {
      yield return null;

      bounceAnimTime += Time.unscaledDeltaTime;

      BouncingContainerTransform.localScale = new Vector3(1, BouncingCurve.Evaluate(bounceAnimTime), 1);
    }
  }
}
