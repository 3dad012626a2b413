/*
 * Shows the GameObject instantly and then invokes the callback, if one is given.
 */
using System;
using UnityEngine;

public class TransitionShow : TransitionEffect
{
  public override void StartEffect(Action callback = null)
  {
    gameObject.SetActive(true);

    if (callback != null)
    {
      callback();
    }
  }
}
