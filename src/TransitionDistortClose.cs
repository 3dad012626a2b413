/*
 * Closes a panel by driving ObjectTransform's x and y scale along XCurve and YCurve over Duration
 * seconds of unscaled time. The white overlay is switched on near the end, then the object is
 * deactivated and the callback runs. If the paired TransitionDistortOpen found in Awake is still
 * playing, it is stopped and the close starts from a matching point on the curves. When animation
 * is disabled, the callback runs at once and this GameObject is deactivated.
 */
using System;
using System.Collections;
using UnityEngine;

public class TransitionDistortClose : TransitionEffect
{
  #region Inspector variables
  public AnimationCurve XCurve;
  public AnimationCurve YCurve;

  public Transform ObjectTransform;
  public GameObject WhiteOverlay;

  public float Duration;
  #endregion

  #region Private variables
  private Transform _cachedTransform;
  private TransitionDistortOpen _openTransition;

  private Action _currentCallback;

  private float _animationRatio = 0;
  #endregion

  public float AnimationRatio
  {
    get { return _animationRatio; }
  }

  private void Awake()
  {
    _cachedTransform = ObjectTransform;

    // Only the first TransitionDistortOpen of type Show on this GameObject is kept; without one, a
    // close never interrupts an opening.
    TransitionDistortOpen[] objectOpenTransitions = GetComponents<TransitionDistortOpen>();

    foreach (TransitionDistortOpen currentTransition in objectOpenTransitions)
    {
      if (currentTransition.TransitionEffectType == TransitionEffect.TransitionType.Show)
      {
        _openTransition = currentTransition;
        break;
      }
    }
  }

  public override void StartEffect(Action callback)
  {
    if (_animationEnabled)
    {
      ObjectTransform.gameObject.SetActive(true);

      _currentCallback = callback;

      // Started by name so StopEffect can stop it with StopCoroutine("DistortClose").
      StartCoroutine("DistortClose");
    }
    else
    {
      if (callback != null)
      {
        callback();

        gameObject.SetActive(false);
      }
      else
      {
        gameObject.SetActive(false);
      }
    }
  }

  public void StopEffect()
  {
    if (_isAnimating)
    {
      StopCoroutine("DistortClose");

      _isAnimating = false;
    }
  }

  private IEnumerator DistortClose()
  {
    _isAnimating = true;

    float animTime = 0;
    // The overlay turns on during the final 0.15 seconds of the close.
    float switchPoint = Duration - 0.15f;

    AudioController.Play("sfx_ui_close");

    if (_openTransition != null && _openTransition.IsAnimating)
    {
      _openTransition.StopEffect();

      // Mirrors the open's progress: if the open was 30% done, the close starts at 70% of
      // Duration.
      animTime = Duration * (1.0f - _openTransition.AnimationRatio);

      float newX = XCurve.Evaluate(animTime);
      float newY = YCurve.Evaluate(animTime);

      // Advances along the close curves, without yielding, until neither axis would be larger than
      // the current scale, so the panel never jumps bigger.
      while ((newX > _cachedTransform.localScale.x || newY > _cachedTransform.localScale.y) &&
             animTime < Duration)
      {
        animTime += Time.unscaledDeltaTime;

        newX = XCurve.Evaluate(animTime);
        newY = YCurve.Evaluate(animTime);
      }
    }

    while (animTime < Duration)
    {
      animTime += Time.unscaledDeltaTime;

      // The last frame usually overshoots Duration, so the ratio is held at 1 there.
      _animationRatio = animTime > Duration ? 1 : animTime / Duration;

      ObjectTransform.localScale = new Vector3(XCurve.Evaluate(animTime),
                                               YCurve.Evaluate(animTime),
                                               1.0f);

      if (animTime >= switchPoint)
      {
        WhiteOverlay.SetActive(true);
      }

      yield return null;
    }

    ObjectTransform.gameObject.SetActive(false);

    _isAnimating = false;

    if (_currentCallback != null)
    {
      _currentCallback();
    }
  }
}
