/*
 * Grows or shrinks this object's local x and y scale by a fixed amount per played move. It stops
 * at a limit or, in Return mode, reverses between the start and the limit. Awake turns Maximum and
 * Step into per-axis totals, and Scale, hooked to the move event, counts pending moves for each
 * axis. Update feeds both axes through ScaleByAxis at Speed units per second. In Return mode
 * ChangeDirection runs only after both axes have flagged reaching their limit.
 */
using UnityEngine;

public class ScaleAnimator : MonoBehaviour 
{
	public enum ScaleType
	{
		Stop,
		Return
	}
	public enum ScaleDirection
	{
		Up,
		Down
	}
	
	public ScaleDirection Direction;
	public ScaleType Type;
	/// <summary>
	/// Scale factor of the full change: Up multiplies the starting scale by it, Down divides by it.
	/// </summary>
	public float Maximum;
	/// <summary>
	/// Number of moves needed to cover the full change; each move scales by the total divided by
	/// Step.
	/// </summary>
	public float Step;
	public float Speed;
	
	private Transform _cachedTransform;
	private int _scaleCounterX;
	private int _scaleCounterY;
	private float _cumulatedStepsX;
	private float _cumulatedInnerStepsX;
	private float _cumulatedStepsY;
	private float _cumulatedInnerStepsY;

	private bool _stoppedX;
	private bool _stoppedY;

	private bool _shouldChangeDirectionX;
	private bool _shouldChangeDirectionY;

	private float _maximumX;
	private float _maximumY;
	private float _stepX;
	private float _stepY;

	enum Axis
	{
		x,
		y
	}

	void Awake()
	{
		LevelManager.Instance.OnMovePlayed += Scale;
		_cachedTransform = transform;
		if(Direction == ScaleDirection.Up)
		{
			// Limits are stored as absolute scale differences. A starting x of 2 with Maximum 1.5
			// gives 1 for Up, or |2/1.5 - 2|, about 0.67, for Down; Step 4 then gives 0.25 or
			// about 0.17 per move.
			_maximumX = _cachedTransform.localScale.x * Maximum - _cachedTransform.localScale.x;
			_maximumY = _cachedTransform.localScale.y * Maximum - _cachedTransform.localScale.y;
		}
		else if(Direction == ScaleDirection.Down)
		{
			_maximumX = Mathf.Abs(_cachedTransform.localScale.x * (1 / Maximum) - _cachedTransform.localScale.x);
			_maximumY = Mathf.Abs(_cachedTransform.localScale.y * (1 / Maximum) - _cachedTransform.localScale.y);
		}

		_stepX = _maximumX / Step;
		_stepY = _maximumY / Step;
	}
	
	void OnDestroy()
	{
		LevelManager.Instance.OnMovePlayed -= Scale;
	}
	
	private void Scale()
	{		
		// A stopped axis ignores moves until ChangeDirection clears its flag; ScaleByAxis itself
		// does not check the flag.
		if(!_stoppedX)
		{
			_scaleCounterX++;
		}

		if(!_stoppedY)
		{
			_scaleCounterY++;
		}

	}
	
	void Update()
	{
		ScaleByAxis(ref _scaleCounterX, ref _cumulatedStepsX, ref _cumulatedInnerStepsX, ref _stepX, ref _maximumX, ref _stoppedX, Axis.x);
		ScaleByAxis(ref _scaleCounterY, ref _cumulatedStepsY, ref _cumulatedInnerStepsY, ref _stepY, ref _maximumY, ref _stoppedY, Axis.y);

		if(_shouldChangeDirectionX && _shouldChangeDirectionY)
		{
			ChangeDirection();
		}
	}

	private void ScaleByAxis(ref int scaleCounter, ref float cumulatedSteps, ref float cumulatedInnerSteps, ref float step, ref float maximum, ref bool stopped, Axis axis)
	{
		// Scales only while moves are pending and neither the total nor the current move's amount
		// is used up.
		if(scaleCounter > 0 && cumulatedSteps < maximum && cumulatedInnerSteps < step)
		{
			float delta = Speed * Time.deltaTime;
			cumulatedInnerSteps += delta;
			cumulatedSteps += delta;
			float lastDelta = Mathf.Abs(maximum) - Mathf.Abs(cumulatedSteps);
			// A negative remainder means this frame overshot the limit, so delta is shortened to
			// land exactly on it: at 0.9 of 1 with delta 0.2 the total reads 1.1, the remainder is
			// -0.1, and the scale changes by only 0.1.
			if(lastDelta <= 0)
			{
				delta += lastDelta;
				scaleCounter -= 1;
				if(Type == ScaleType.Return)
				{
					if(axis == Axis.x)
					{
						_shouldChangeDirectionX = true;
						stopped = true;
					}
					else if(axis == Axis.y)
					{
						_shouldChangeDirectionY = true;
						stopped = true;
					}
					
					// Counters restart, so the next leg, in the opposite direction after
					// ChangeDirection, starts from zero. In Stop mode they stay past the limit,
					// which keeps the guard above false from then on.
					cumulatedSteps = 0;
					cumulatedInnerSteps = 0;
				}
				else if(Type == ScaleType.Stop)
				{
					stopped = true;
				}
			}
			else
			{
				// Same trimming for the end of a single move; it also corrects the running total
				// and readies the inner counter for the next pending move.
				lastDelta = Mathf.Abs(step) - Mathf.Abs(cumulatedInnerSteps);
				if(lastDelta <= 0)
				{
					cumulatedSteps += lastDelta;
					delta += lastDelta;
					cumulatedInnerSteps = 0;
					scaleCounter -= 1;
				}
			}
			if(Direction == ScaleDirection.Up)
			{
				if(axis == Axis.x)
				{
					_cachedTransform.localScale = new Vector3(_cachedTransform.localScale.x + delta, _cachedTransform.localScale.y, _cachedTransform.localScale.z);
				}
				else if(axis == Axis.y)
				{
					_cachedTransform.localScale = new Vector3(_cachedTransform.localScale.x, _cachedTransform.localScale.y + delta, _cachedTransform.localScale.z);
				}
			}
			else if(Direction == ScaleDirection.Down)
			{
				if(axis == Axis.x)
				{
					_cachedTransform.localScale = new Vector3(_cachedTransform.localScale.x - delta, _cachedTransform.localScale.y, _cachedTransform.localScale.z);
				}
				else if(axis == Axis.y)
				{
					_cachedTransform.localScale = new Vector3(_cachedTransform.localScale.x, _cachedTransform.localScale.y - delta, _cachedTransform.localScale.z);
				}
			}
		}
	}

	private void ChangeDirection()
	{
		if(Direction == ScaleDirection.Up)
		{
			Direction = ScaleDirection.Down;
		}
		else
		{
			Direction = ScaleDirection.Up;
		}

		_shouldChangeDirectionX = false;
		_shouldChangeDirectionY = false;
		
		_stoppedX = false;
		_stoppedY = false;
	}
}
