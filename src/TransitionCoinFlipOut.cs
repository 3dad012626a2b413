/*
 * Hides the object by shrinking its x scale to zero over Duration seconds of unscaled time. It
 * then calls the callback, deactivates the object and restores the original scale, so the next
 * flip starts from full width.
 */
using System;
using System.Collections;
using UnityEngine;

public class TransitionCoinFlipOut : TransitionEffect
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
    _cachedTransform = transform;
  }

  public override void StartEffect(Action callback)
  {
    gameObject.SetActive(true);
    StartCoroutine(FlipCoin(callback));
  }

  private IEnumerator FlipCoin(Action callback)
  {
    Vector3 startVector = _cachedTransform.localScale;
    Vector3 endVector = new Vector3(0, startVector.y, startVector.z);

    float ratio = 0;

    _isAnimating = true;

    while (ratio < 1)
    {
      yield return null;

      ratio += Time.unscaledDeltaTime / Duration;

      _cachedTransform.localScale = Vector3.Lerp(startVector, endVector, ratio);
    }

    _isAnimating = false;

    if (callback != null)
    {
      callback();
    }

    gameObject.SetActive(false);
    // The scale is reset only after deactivation, so the restored width is never drawn.
    _cachedTransform.localScale = startVector;
  }
}
