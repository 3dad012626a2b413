/*
 * Slides the object horizontally in local space from StartPositionX to FinalPositionX over
 * Duration seconds of unscaled time. It then calls the callback and snaps the object back to
 * StartPositionX. If the TransitionSlideFromSide on the same GameObject is still sliding, it is
 * stopped and this slide continues from the current x.
 */
using System;
using System.Collections;
using UnityEngine;

public class TransitionSlideToSide : TransitionEffect
{
  #region Inspector variables
  public float StartPositionX;
  public float FinalPositionX;
  public float Duration;
  #endregion

  #region Private variables
  private Transform _cachedTransform;
  private TransitionSlideFromSide _openTransition;

  private Action _currentCallback;
  #endregion

  private void Awake()
  {
    _cachedTransform = transform;

    _openTransition = GetComponent<TransitionSlideFromSide>();
  }

  public override void StartEffect(Action callback = null)
  {
    gameObject.SetActive(true);

    _currentCallback = callback;

    // Started by name so StopEffect can stop it with StopCoroutine("SlideToSide").
    StartCoroutine("SlideToSide");
  }

  public void StopEffect()
  {
    if (_isAnimating)
    {
      StopCoroutine("SlideToSide");

      _isAnimating = false;
    }
  }

  private IEnumerator SlideToSide()
  {
    _isAnimating = true;

    Vector3 startPosition = new Vector3(StartPositionX, _cachedTransform.localPosition.y, _cachedTransform.localPosition.z);
    Vector3 endPosition = new Vector3(FinalPositionX, startPosition.y, startPosition.z);

    float ratio = 0;

    if (_openTransition != null &&
        _openTransition.IsAnimating)
    {
      _openTransition.StopEffect();

      // Progress is measured against this component's own start and end, so a smooth reversal
      // depends on both slide components sharing the same two x values: start 0, end -500 and
      // current -200 give 0.4.
      ratio = Mathf.Abs((_cachedTransform.localPosition.x - startPosition.x) / (endPosition.x - startPosition.x));
    }

    while (ratio < 1)
    {
      ratio += Time.unscaledDeltaTime / Duration;

      _cachedTransform.localPosition = Vector3.Lerp(startPosition, endPosition, ratio);

      yield return null;
    }

    if (_currentCallback != null)
    {
      _currentCallback();
    }

    // This component never deactivates the object, so resetting it here leaves it visible at its
    // start position once the callback has run.
    _cachedTransform.localPosition = startPosition;

    _isAnimating = false;
  }
}
