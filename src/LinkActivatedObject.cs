/*
 * Moves, rotates or scales an object by one step each time any activator in its ActivatorContainer
 * is hit. Activate computes the next target from the last queued target rather than the current
 * transform, then enqueues it. Each frame, Update dequeues targets one at a time and lerps the
 * transform toward each over AnimationDuration seconds. GetNextValue applies the step and decides
 * what happens at the Min or Max edge: reverse, wrap or stop. While an animation runs, qualifying
 * boovs it collides with get a foomp effect and are recycled, and a new boov is spawned for each
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Math = System.Math;
using UnityEngine;


public class LinkActivatedObject : LevelObject {

	[Serializable]
	public enum MovementType {Horizontal, Vertical, Rotation, Scaling};
	[Serializable]
	public enum MovementDirection {Left, Right, Up, Down};
	[Serializable]
	public enum MovementLoopingType {Return, Stop, Loop};
	
	/// <summary>
	/// Hits on its activators call Activate. When DieWhenActivatorsAreGone is set, the container's
	/// empty callback deactivates this object.
	/// </summary>
	public ActivatorContainer ActivatorContainer;
	public float AnimationDuration = 0.5f;
	public bool DestroysBoovs = true;
	
	public MovementType ObjectMovementType;
	public MovementDirection ObjectMovementStartDirection;
	public MovementLoopingType ObjectMovementLoopingType;
	/// <summary>
	/// This is the amount added or subtracted per activation, in local units, degrees or scale
	/// depending on ObjectMovementType.
	/// </summary>
	public float SteppingValue;
	/// <summary>
	/// For Horizontal and Vertical, Start turns Min and Max from offsets into absolute local
	/// coordinates. For Rotation and Scaling they are used as given.
	/// </summary>
	public float MinValue;
	public float MaxValue;
	public Collider2D Collider;
    public bool DieWhenActivatorsAreGone;
	
	/// <summary>
	/// Hits that arrive during an animation wait here and play in order.
	/// </summary>
	private Queue<Vector3> _targetStateQueue = new Queue<Vector3>();

	private MovementDirection _currentMovementDirection;
	private bool _stopped = false;
	
	private float _animStartTime;
	private Vector3 _startAnimState;
	private Vector3 _targetState;
	/// <summary>
	/// This is the target of the latest Activate. Computing steps from it lets quick hits
	/// accumulate: from x = 0 with a step of 1, three hits queue 1, 2 and 3.
	/// </summary>
	private Vector3 _lastStateInQueue;
	private bool _inAnim;
    private bool _isFullRotationLoop = false;
	
	void Start()
	{
		_currentMovementDirection = ObjectMovementStartDirection;

        if (DieWhenActivatorsAreGone)
        {
            ActivatorContainer.OnEmptyCallBack += DestroyAnim;
        }

        // Parenting the container makes the activators move with this object.
        ActivatorContainer.CachedTransform.parent = this.CachedTransform;
        
		for(int i=0; i < ActivatorContainer.Activators.Count; i++)
        {
            ActivatorContainer.Activators[i].OnHitCallBack += Activate;
        }
        switch(ObjectMovementType)
        {
            case MovementType.Horizontal:
                _lastStateInQueue = CachedTransform.localPosition;
                // For example, a local x of 2 with MinValue -1 and MaxValue 3 gives a range of 1
                // to 5.
                MinValue += CachedTransform.localPosition.x;
                MaxValue += CachedTransform.localPosition.x;
                break;
            case MovementType.Vertical:
                _lastStateInQueue = CachedTransform.localPosition;
                MinValue += CachedTransform.localPosition.y;
                MaxValue += CachedTransform.localPosition.y;
                break;
            case MovementType.Rotation:
                // Moving Right lowers the angle, so a z of 0 is stored as 360. The first step then
                // goes from 360 down instead of below zero.
                _lastStateInQueue = (Math.Abs(CachedTransform.eulerAngles.z) < 0.001f && _currentMovementDirection == MovementDirection.Right ? 
                        new Vector3(CachedTransform.eulerAngles.x, CachedTransform.eulerAngles.y, 360) 
                        : CachedTransform.eulerAngles);
                // A loop whose ends are equal modulo 360, such as 0 and 360, is a full circle.
                // GetNextRotation then wraps to the edge value itself rather than to the opposite
                // end.
                _isFullRotationLoop = (ObjectMovementLoopingType == MovementLoopingType.Loop && (MaxValue % 360  == MinValue % 360));
                break;
            case MovementType.Scaling:
                _lastStateInQueue = CachedTransform.localScale;
                break;
        }
	}

	void Update()
	{
		UpdateAnim();
	}
	
	private void DestroyAnim()
	{
		// The object is deactivated, not destroyed.
		this.gameObject.SetActive(false);
	}
	
	private void UpdateAnimStates()
	{
		if(_targetStateQueue.Count > 0)
		{
			switch(ObjectMovementType)
	        {
	            case MovementType.Horizontal:
	            case MovementType.Vertical:
	                // Starting from the current transform makes each dequeued target animate from
	                // where the previous one ended.
	                _startAnimState = CachedTransform.localPosition;
	                break;
	            case MovementType.Rotation:
	                _startAnimState = (Math.Abs(CachedTransform.eulerAngles.z) < 0.001f && _currentMovementDirection == MovementDirection.Right ? 
	                                        new Vector3(CachedTransform.eulerAngles.x, CachedTransform.eulerAngles.y, 360) 
	                                        : CachedTransform.eulerAngles);
	                break;
	            case MovementType.Scaling:
	                _startAnimState = CachedTransform.localScale;
	                break;
	        }
			
			_targetState = _targetStateQueue.Dequeue();
			_animStartTime = Time.time;
			_inAnim = true;
		}
	}
	
	private void UpdateAnim()
	{
		if(!_inAnim)
		{
			UpdateAnimStates();
			
			if(!_inAnim)
			{
				return;
			}
		}
		
		// For example, 0.25 s into a 0.5 s duration gives 0.5. Vector3.Lerp clamps values above 1,
		// so the last frame lands exactly on the target and _inAnim turns false.
		float lerpValue = (Time.time - _animStartTime)/AnimationDuration;
		
		_inAnim = (lerpValue < 1);
		
		switch(ObjectMovementType)
        {
            case MovementType.Horizontal:
            case MovementType.Vertical:
                CachedTransform.localPosition = Vector3.Lerp(_startAnimState, _targetState, lerpValue);
                break;
            case MovementType.Rotation:
                // Euler angles are lerped component-wise. The 0-to-360 substitution keeps z moving
                // the intended way, for example 360 to 270 rather than 0 to 270.
                CachedTransform.eulerAngles = Vector3.Lerp(_startAnimState, _targetState, lerpValue);
                break;
            case MovementType.Scaling:
                CachedTransform.localScale = Vector3.Lerp(_startAnimState, _targetState, lerpValue);
                break;
        }
	}

	void OnCollisionEnter2D(Collision2D collision)
    {
        // Only a moving object pushes boovs out.
        if (!_inAnim)
        {
            return;
        }
        if (!DestroysBoovs)
            return;

        Boov b = collision.gameObject.GetComponent<LevelObject>() as Boov; // using TryGet's out param doesn't seem to work as expected
        // and when messing with the Boov classes hierarchy, the PoolExpand methods get confused
        // so a null check is basically a TryGet pattern
        if (b != null && !b.IsInCluster && !(b is BoovBaby) && !(b is MysteryBox) && !(b is UnfoompableBoov)
                      && !LevelManager.Instance.SelectedBoovs.Contains(b))
        {
            b.EffectStop(string.Empty, true);
            b.CreateFoompEffect();
            LevelManager.Instance.RecycleObject(b);
            LevelManager.Instance.SpawnBoov(false);
        }
    }
	private void Activate()
	{
		AudioController.Play("sfx_platform_move");
		
		switch(ObjectMovementType)
        {
            case MovementType.Horizontal:
                // The assignment inside Enqueue updates _lastStateInQueue, so the next hit builds
                // on this target.
                _targetStateQueue.Enqueue(_lastStateInQueue = GetNextPositionHorizontal());
                break;
            case MovementType.Vertical:
                _targetStateQueue.Enqueue(_lastStateInQueue = GetNextPositionVertical());
                break;
            case MovementType.Rotation:
                _targetStateQueue.Enqueue(_lastStateInQueue = GetNextRotation());
                break;
            case MovementType.Scaling:
                _targetStateQueue.Enqueue(_lastStateInQueue = GetNextScale());
                break;
        }
	}
	
	private Vector3 GetNextPositionHorizontal()
    {
        switch(_currentMovementDirection)
        {
            case MovementDirection.Left:
                return new Vector3(GetNextValue(_lastStateInQueue.x, MinValue, true, MovementDirection.Right, MaxValue), _lastStateInQueue.y, _lastStateInQueue.z);
            case MovementDirection.Right:
                return new Vector3(GetNextValue(_lastStateInQueue.x, MaxValue, false, MovementDirection.Left, MinValue), _lastStateInQueue.y, _lastStateInQueue.z);
        }
        return _lastStateInQueue;
    }
    private Vector3 GetNextPositionVertical()
    {
        switch(_currentMovementDirection)
        {
            case MovementDirection.Down:
                return new Vector3(_lastStateInQueue.x, GetNextValue(_lastStateInQueue.y, MinValue, true, MovementDirection.Up, MaxValue), _lastStateInQueue.z);
            case MovementDirection.Up:
                return new Vector3(_lastStateInQueue.x, GetNextValue(_lastStateInQueue.y, MaxValue, false, MovementDirection.Down, MinValue), _lastStateInQueue.z);
        }
        return _lastStateInQueue;
    }
    private Vector3 GetNextRotation()
    {
        switch (_currentMovementDirection)
        {
            case MovementDirection.Left:
                // Left raises z toward MaxValue. A z of 360 restarts from 0, and other values are
                // rounded to whole degrees. For example, z = 360 with a step of 90 gives 90.
                return new Vector3(_lastStateInQueue.x, _lastStateInQueue.y, GetNextValue((360 - Math.Abs(_lastStateInQueue.z) >= 0.001f ? (float)Math.Round(_lastStateInQueue.z) : 0), MaxValue, false, MovementDirection.Right, (_isFullRotationLoop? MaxValue : MinValue)));
            case MovementDirection.Right:
                // Right lowers z toward MinValue, and a z of 0 is treated as 360. With a step of
                // 90, the target becomes 270.
                return new Vector3(_lastStateInQueue.x, _lastStateInQueue.y, GetNextValue((Math.Abs(_lastStateInQueue.z) >= 0.001f ? (float)Math.Round(_lastStateInQueue.z) : 360), MinValue, true, MovementDirection.Left, (_isFullRotationLoop? MinValue : MaxValue)));
        }
        return _lastStateInQueue;
    }
	
	private Vector3 GetNextScale()
    {
        switch(_currentMovementDirection)
        {
            case MovementDirection.Down:
                // The x value is applied to both x and y, so the scale stays uniform in the plane
                // and z is unchanged.
                float nextXValue = GetNextValue(_lastStateInQueue.x, MinValue, true, MovementDirection.Up, MaxValue);
                return new Vector3(nextXValue, nextXValue, _lastStateInQueue.z);
            case MovementDirection.Up:
                float nextYValue = GetNextValue(_lastStateInQueue.x, MaxValue, false, MovementDirection.Down, MinValue);
                return new Vector3(nextYValue, nextYValue, _lastStateInQueue.z);
        }
        return _lastStateInQueue;
    }

    private float GetNextValue(float toEdit, float edgeValue, bool negative, 
                                MovementDirection returningDirection, float loopValue)
    {
        // Once Stop has been reached, every later activation enqueues the same value.
        if(_stopped)
        {
            return toEdit;
        }
        float step = negative ? (-1)*SteppingValue : SteppingValue;
        // The edge counts as reached when the next step lands within 0.1 of it. For example, with
        // MaxValue 3 and a step of 1, values go 0, 1, 2, and then 2 + 1 triggers the looping rule.
        if(Math.Abs(edgeValue - (toEdit + step)) <= 0.1f)
        {
            switch(ObjectMovementLoopingType)
            {
                case MovementLoopingType.Return:
                    // Return snaps to the edge and reverses direction for later steps.
                    _currentMovementDirection = returningDirection;
                    toEdit = edgeValue;
                    break;
                case MovementLoopingType.Loop:
                    // Loop jumps straight to loopValue.
                    toEdit = loopValue;
                    break;
                case MovementLoopingType.Stop:
                    // Stop snaps to the edge and freezes all further steps.
                    toEdit = edgeValue;
                    _stopped = true;
                    break;
            }
        }
        else
        {
            toEdit += step;  
        }
        return toEdit;
    }
}
