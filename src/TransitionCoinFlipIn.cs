/*
 * Reveals the object by growing its x scale from zero back to the scale it had when the effect
 * started, after an optional Delay. It uses unscaled time, so it also runs while timeScale is
 * zero, and it calls the callback once full width is reached.
 */
using System;
using System.Collections;
using UnityEngine;

public class TransitionCoinFlipIn : TransitionEffect
{
  #region Inspector variables
  public float Duration;
  public float Delay;
  #endregion

  #region Private variables
  private Transform _cachedTransform;
  #endregion

  private void Awake()
  {
    _cachedTransform = base.transform;
  }

  public override void StartEffect(Action callback)
  {
    gameObject.SetActive(true);
    StartCoroutine(FlipCoin(callback));
  }

  private IEnumerator FlipCoin(Action callback)
  {
    Vector3 endVector = _cachedTransform.localScale;
    Vector3 startVector = new Vector3(0, endVector.y, endVector.z);
    _isAnimating = true;
    _cachedTransform.localScale = startVector;

    float ratio = 0;

    for (float elapsedTime = 0; elapsedTime < Delay; elapsedTime += Time.unscaledDeltaTime)
    {
      yield return null;
    }

    while (ratio < 1)
    {
      yield return null;

      // With Duration 0.5 at 60 fps the ratio rises about 0.033 per frame, and Vector3.Lerp clamps
      // the ratio to 1, so the last step lands exactly on endVector.
      ratio += Time.unscaledDeltaTime / Duration;

      _cachedTransform.localScale = Vector3.Lerp(startVector, endVector, ratio);
    }

    _isAnimating = false;

    if (callback != null)
    {
      callback();
    }
  }
}
