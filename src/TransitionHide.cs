/*
 * Hides the GameObject instantly and then invokes the callback, if one is given.
 */
using System;
using UnityEngine;

public class TransitionHide : TransitionEffect
{
  public override void StartEffect(Action callback = null)
  {
    gameObject.SetActive(false);

    if (callback != null)
    {
      callback();
    }
  }
}
