/*
 * Slides the object horizontally in local space from StartPositionX to FinalPositionX over
 * Duration seconds of unscaled time, keeping its y and z. It then calls the callback. If the
 * TransitionSlideToSide on the same GameObject is mid-slide, it is stopped and this slide resumes
 * from the current x so the motion reverses without a jump.
 */
using System;
using System.Collections;
using UnityEngine;

public class TransitionSlideFromSide : TransitionEffect
{
  #region Inspector variables
  public float StartPositionX;
  public float FinalPositionX;
  public float Duration;
  #endregion

  #region Private variables
  private Transform _cachedTransform;
  private TransitionSlideToSide _closeTransition;

  private Action _currentCallback;
  #endregion

  private void Awake()
  {
    _cachedTransform = transform;

    _closeTransition = GetComponent<TransitionSlideToSide>();
  }

  public override void StartEffect(Action callback = null)
  {
    gameObject.SetActive(true);

    _currentCallback = callback;

    // Started by name so StopEffect can stop it with StopCoroutine("SlideFromSide").
    StartCoroutine("SlideFromSide");
  }

  public void StopEffect()
  {
    if (_isAnimating)
    {
      StopCoroutine("SlideFromSide");

      _isAnimating = false;
    }
  }

  private IEnumerator SlideFromSide()
  {
    _isAnimating = true;

    Vector3 endPosition = new Vector3(FinalPositionX, _cachedTransform.localPosition.y, _cachedTransform.localPosition.z);
    Vector3 startPosition = new Vector3(StartPositionX, endPosition.y, endPosition.z);

    float ratio = 0;

    if (_closeTransition != null &&
        _closeTransition.IsAnimating)
    {
      _closeTransition.StopEffect();

      // Fraction of the path already covered: start -500, end 0 and current -200 give 300 / 500 =
      // 0.6.
      ratio = Mathf.Abs((_cachedTransform.localPosition.x - startPosition.x) / (endPosition.x - startPosition.x));
    }

    while (ratio < 1)
    {
      ratio += Time.unscaledDeltaTime / Duration;

      _cachedTransform.localPosition = Vector3.Lerp(startPosition, endPosition, ratio);

      yield return null;
    }

    // The callback runs while IsAnimating is still true.
    if (_currentCallback != null)
    {
      _currentCallback();
    }

    _isAnimating = false;
  }
}
