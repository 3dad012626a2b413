/*
 * Changes nothing on screen; it only invokes the callback, if one is given.
 */
using System;
using UnityEngine;

public class TransitionNone : TransitionEffect
{
  public override void StartEffect(Action callback = null)
  {
    if (callback != null)
    {
      callback();
    }
  }
}
