/*
 * Opens a panel by driving ObjectTransform's x and y scale along XCurve and YCurve over Duration
 * seconds of unscaled time. The white overlay is shown at the start and hidden in the final 0.25
 * seconds, then the callback runs. If the paired TransitionDistortClose found in Awake is still
 * playing, it is stopped and the open resumes from a matching curve point. When animation is
 * disabled, the callback runs first and this GameObject is then activated.
 */
using System;
using System.Collections;
using UnityEngine;

public class TransitionDistortOpen : TransitionEffect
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
  private TransitionDistortClose _closeTransition;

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

    TransitionDistortClose[] objectCloseTransitions = GetComponents<TransitionDistortClose>();

    foreach (TransitionDistortClose currentTransition in objectCloseTransitions)
    {
      // Only the first TransitionDistortClose of type Close on this GameObject is kept.
      if (currentTransition.TransitionEffectType == TransitionEffect.TransitionType.Close)
      {
        _closeTransition = currentTransition;
        break;
      }
    }
  }

  public override void StartEffect(Action callback)
  {
    if (_animationEnabled)
    {
      ObjectTransform.gameObject.SetActive(true);
      WhiteOverlay.SetActive(true);

      _currentCallback = callback;

      // Started by name so StopEffect can stop it with StopCoroutine("DistortOpen").
      StartCoroutine("DistortOpen");
    }
    else
    {
      if (callback != null)
      {
        callback();

        gameObject.SetActive(true);
      }
      else
      {
        gameObject.SetActive(true);
      }
    }
  }

  public void StopEffect()
  {
    if (_isAnimating)
    {
      StopCoroutine("DistortOpen");

      _isAnimating = false;
    }
  }

  private IEnumerator DistortOpen()
  {
    _isAnimating = true;
    float animTime = 0;

    float switchPoint = Duration - 0.25f;

    // The starting scale is applied before the first yield so the panel doesn't flash at its
    // previous size.
    ObjectTransform.localScale = new Vector3(XCurve.Evaluate(animTime),
                                             YCurve.Evaluate(animTime),
                                             1.0f);

    AudioController.Play("sfx_ui_open");

    if (_closeTransition != null && _closeTransition.IsAnimating)
    {
      _closeTransition.StopEffect();

      // Mirrors the close's progress: if the close was 40% done, the open starts at 60% of
      // Duration.
      animTime = Duration * (1.0f - _closeTransition.AnimationRatio);

      float newX = XCurve.Evaluate(animTime);
      float newY = YCurve.Evaluate(animTime);

      // Advances along the open curves, without yielding, until neither axis would be smaller than
      // the current scale, so the panel never snaps smaller.
      while ((newX < _cachedTransform.localScale.x || newY < _cachedTransform.localScale.y) &&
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
        WhiteOverlay.SetActive(false);
      }

      yield return null;
    }

    _isAnimating = false;

    if (_currentCallback != null)
    {
      _currentCallback();
    }
  }
}
