/*
 * Base for UI transitions: each subclass implements StartEffect to show, hide or animate its
 * GameObject and then invokes the optional callback. IsAnimating lets paired transitions detect an
 * effect in progress, and EnableAnimation toggles the _animationEnabled flag that subclasses may
 * check.
 */
using System;
using UnityEngine;

public abstract class TransitionEffect : MonoBehaviour
{
  public enum TransitionType
  {
    Show,
    Close,
    RecoverFocus,
    LostFocus,
  }

  #region Inspector variables
  public TransitionType TransitionEffectType;
  #endregion

  #region Protected variables
  protected bool _isAnimating;
  #endregion

  #region Protected variables
  protected bool _animationEnabled = true;
  #endregion

  public bool IsAnimating
  {
    get { return _isAnimating; }
  }

  public void EnableAnimation(bool value)
  {
    _animationEnabled = value;
  }

  public abstract void StartEffect(Action callback = null);
}
