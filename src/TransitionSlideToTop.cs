/*
 * Moves the object's local Y from StartPositionY to FinalPositionY over Duration seconds of
 * unscaled time, in a coroutine started by StartEffect, then runs the stored callback. Awake finds
 * any TransitionSlideFromTop on the same object, so an unfinished slide-in is stopped and the
 * slide-out goes on from the current Y.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Slides out along Y from StartPositionY to FinalPositionY and stays at the end position.
/// </summary>
public class TransitionSlideToTop : TransitionEffect
{
  #region Inspector variables
  public float StartPositionY;
  public float FinalPositionY;
  public float Duration;
  #endregion

  #region Private variables
  private Transform _cachedTransform;
  private TransitionSlideFromTop _openTransition;

  private Action _currentCallback;
  #endregion

  private void Awake()
  {
    _cachedTransform = transform;

    _openTransition = GetComponent<TransitionSlideFromTop>();
  }

  public override void StartEffect(Action callback = null)
  {
    // The object is activated first because a coroutine cannot start on an inactive object.
    gameObject.SetActive(true);

    _currentCallback = callback;

    StartCoroutine("SlideToTop");
  }

  public void StopEffect()
  {
    if (_isAnimating)
    {
      StopCoroutine("SlideToTop");

      _isAnimating = false;
    }
  }

  private IEnumerator SlideToTop()
  {
    _isAnimating = true;

    Vector3 startPosition = new Vector3(_cachedTransform.localPosition.x, StartPositionY, _cachedTransform.localPosition.z);
    Vector3 endPosition = new Vector3(startPosition.x, FinalPositionY, startPosition.z);

    float ratio = 0;

    if (_openTransition != null &&
        _openTransition.IsAnimating)
    {
      _openTransition.StopEffect();

      // The ratio is taken from the current Y so an interrupted slide-in carries on from there.
      ratio = Mathf.Abs((_cachedTransform.localPosition.y - startPosition.y) / (endPosition.y - startPosition.y));
    }

    while (ratio < 1)
    {
      // Vector3.Lerp clamps the ratio, so the last frame lands exactly on endPosition; with
      // Duration 0.5 and 0.1 s frames this takes five steps of 0.2.
      ratio += Time.unscaledDeltaTime / Duration;

      _cachedTransform.localPosition = Vector3.Lerp(startPosition, endPosition, ratio);

      yield return null;
    }

    if (_currentCallback != null)
    {
      _currentCallback();
    }

    _isAnimating = false;
  }
}
