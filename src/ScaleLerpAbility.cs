/*
 * Animates a transform's local scale linearly to a target over a given time, on selected axes
 * only. LerpScale records start, target and duration and starts UpdateScaleLerp repeating every
 * UpdateRate seconds. Update counts the remaining time down and, at zero, snaps to the target and
 * cancels the repeat.
 */
using UnityEngine;
using System.Collections;

public class ScaleLerpAbility : MonoBehaviour {
	public Transform TargetTransform;
	public float UpdateRate = 0.01f;
	public bool ScaleX = true;
	public bool ScaleY = true;
	public bool ScaleZ = true;
	
	private float _scaleTime = 2;
	private float _scaleTimeRemain;
	private Vector3 _startScaleValue;
	private Vector3 _targetScaleValue;
	
	/// <summary>
	/// Falls back to this object's own transform when no target is assigned.
	/// </summary>
	private void Start () {
		if (TargetTransform == null)
		{
			TargetTransform = transform;
		}
	}
	
	private void Update () 
	{
		if(_scaleTimeRemain > 0)
		{
			_scaleTimeRemain -= Time.deltaTime;
			if(_scaleTimeRemain <= 0)
			{
				_scaleTimeRemain = 0;
				Vector3 result = _startScaleValue;
				if(ScaleX)
				{
					result.x = _targetScaleValue.x;
				}
				if(ScaleY)
				{
					result.y = _targetScaleValue.y;
				}
				if(ScaleZ)
				{
					result.z = _targetScaleValue.z;
				}
				TargetTransform.localScale = result;
				// CancelInvoke stops every invoke on this component, ending the repeating
				// UpdateScaleLerp.
				CancelInvoke();
			}
		}
		
	}
    public void LerpScale(Vector3 targetScale, float ScaleTime)
    {
		_startScaleValue = TargetTransform.localScale;
		_scaleTime = ScaleTime;
		_targetScaleValue = targetScale;
		_scaleTimeRemain = ScaleTime;
		// A zero or negative time applies the target at once, since ratio becomes 0, and cancels
		// any lerp already running.
		if(ScaleTime <= 0)
		{
			_scaleTimeRemain = 0;
			CancelInvoke();
			UpdateScaleLerp();
			return;
		}
		InvokeRepeating("UpdateScaleLerp",0,UpdateRate);
    }
	
	private void UpdateScaleLerp()
	{
		Vector3 scale = _startScaleValue;
		// ratio falls from 1 to 0 as time runs out; start 1, target 2 and ratio 0.25 give 2 - 1 ×
		// 0.25 = 1.75. Axes switched off keep their start value.
		float ratio = _scaleTime > 0 ? _scaleTimeRemain / _scaleTime : 0;
		if(ScaleX)
		{
			scale.x = (_targetScaleValue.x - (_targetScaleValue.x - _startScaleValue.x) * ratio);
		}
		if(ScaleY)
		{
			scale.y = (_targetScaleValue.y - (_targetScaleValue.y - _startScaleValue.y) * ratio);
		}
		if(ScaleZ)
		{
			scale.z = (_targetScaleValue.z - (_targetScaleValue.z - _startScaleValue.z) * ratio);
		}
		TargetTransform.localScale = scale;
	}
	
    public void LerpScaleCoroutine(Vector3 targetScale, float ScaleTime, float delay)
    {
        StartCoroutine(StartLerpScaleCoroutine(targetScale, ScaleTime, delay));
    }
	
    /// <summary>
    /// The start scale is read when LerpScale runs after the delay, not when this coroutine begins.
    /// </summary>
    private IEnumerator StartLerpScaleCoroutine(Vector3 targetScale, float ScaleTime, float delay)
    {
        yield return new WaitForSeconds(delay);
        LerpScale(targetScale, ScaleTime);
    }
	private void OnDestroy()
	{
		TargetTransform = null;// do to avoid memory leaks
	}
}
