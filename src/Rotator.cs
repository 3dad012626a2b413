/*
 * Turns this object about its local z axis by a fixed angle each time the level reports a played
 * move, in one of three modes. Rotate is hooked to the move event in Awake and appends one entry
 * per move to a queue. Update animates only the head entry, at Speed degrees per second, flags it
 * false when its angle is done and removes it on the next frame. Normal repeats the same turn on
 * every move. Return swings back and forth between the start and MaxAngle. Stop halts once
 * MaxAngle is reached and then discards every queued move.
 */
using UnityEngine;
using System.Collections.Generic;

public class Rotator : MonoBehaviour
{
	public enum RotationType
	{
		Normal,
		Stop,
		Return
	}

	/// <summary>
	/// Chooses which branch of Update handles queued moves.
	/// </summary>
	public RotationType Type;
	/// <summary>
	/// Total swing allowed in Return and Stop modes; Awake gives it the sign of RotateDegree.
	/// </summary>
	public float MaxAngle;
	[Range (-360f,360f)]
	public float RotateDegree;
	/// <summary>
	/// Degrees per second; each frame adds Speed times Time.deltaTime to the counters.
	/// </summary>
	public float Speed;

	private Transform _cachedTransform;
	/// <summary>
	/// Degrees turned so far in the move at the head of the queue; reset to zero when that move
	/// completes.
	/// </summary>
	private float _cumulatedRotation;
	/// <summary>
	/// Degrees turned since the current leg toward or away from MaxAngle began; it carries over
	/// between moves, so the limit can fall in the middle of a move.
	/// </summary>
	private float _cumulatedMaxRotation;
	/// <summary>
	/// In Return mode, true while swinging back toward the start; in Stop mode, true once MaxAngle
	/// has been reached.
	/// </summary>
	private bool _stopped;
	/// <summary>
	/// One entry per played move: true while it still has to turn, false once finished, after which
	/// the next frame removes it.
	/// </summary>
	private List<bool> _rotationQueue = new List<bool>();

	private void Rotate()
	{
		_rotationQueue.Add(true);
	}

	void Awake()
	{
		// Each played move now calls Rotate; OnDestroy removes the handler.
		LevelManager.Instance.OnMovePlayed += Rotate;
		_cachedTransform = transform;
		// Matching the signs lets the later checks compare magnitudes and turn in one consistent
		// direction; RotateDegree -45 with MaxAngle 90 makes MaxAngle -90.
		if(Mathf.Sign(RotateDegree) != Mathf.Sign(MaxAngle))
		{
			MaxAngle *= -1f;
		}
	}
	
	void OnDestroy()
	{
		LevelManager.Instance.OnMovePlayed -= Rotate;
	}
	
	void Update()
	{
		if(_rotationQueue.Count > 0)
		{
			switch(Type)
			{
			case RotationType.Normal:

				if(_rotationQueue[0])
				{
					float delta = Speed * Time.deltaTime;
					_cumulatedRotation += delta;
					// Only magnitudes are counted; the sign of RotateDegree just picks the
					// direction of each turn.
					if(_cumulatedRotation < Mathf.Abs(RotateDegree))
					{

						if(RotateDegree > 0)
						{
							_cachedTransform.Rotate(new Vector3(0, 0, 1), delta);
						}
						else
						{
							_cachedTransform.Rotate(new Vector3(0, 0, 1), -delta);
						}
					}
					else
					{
						// On overshoot, this frame's delta is taken back and only the remainder is
						// turned, so the move totals exactly RotateDegree: with 90 degrees and
						// 40-degree frames the counter reads 40, 80, 120, then backs off to 80 and
						// turns the last 10.
						_cumulatedRotation -= delta;
						float lastDelta = Mathf.Abs(RotateDegree) - _cumulatedRotation;
						if(RotateDegree > 0)
						{
							_cachedTransform.Rotate(new Vector3(0, 0, 1), lastDelta);
						}
						else
						{
							_cachedTransform.Rotate(new Vector3(0, 0, 1), -lastDelta);
						}
						_cumulatedRotation = 0;
						_rotationQueue[0] = false;
					}
				}
				else
				{
					// Finished moves are removed one frame after completing, so consecutive queued
					// moves are separated by one idle frame.
					_rotationQueue.RemoveAt(0);
				}
				break;

			case RotationType.Return:

				if(_rotationQueue[0])
				{
					float delta = Speed * Time.deltaTime;
					_cumulatedRotation += delta;
					_cumulatedMaxRotation += delta;
					if(!_stopped)
					{
						// A move ends at whichever limit comes first; the max check below runs
						// first, so when both are reached in the same frame the leg ends.
						if(_cumulatedMaxRotation < Mathf.Abs(MaxAngle) && _cumulatedRotation < Mathf.Abs(RotateDegree))
						{
							if(RotateDegree > 0)
							{
								_cachedTransform.Rotate(new Vector3(0, 0, 1), delta);
							}
							else
							{
								_cachedTransform.Rotate(new Vector3(0, 0, 1), -delta);
							}
						}
						else    
						{
							if(_cumulatedMaxRotation >= Mathf.Abs(MaxAngle))//Has reached max
							{
								// Snaps to exactly MaxAngle, flips _stopped so later moves swing
								// back, and clears both counters for the new leg. With
								// RotateDegree 40 and MaxAngle 90 the moves turn 40, 40, then 10,
								// and the return leg turns 40, 40, 10 again.
								_cumulatedMaxRotation -= delta;
								float lastDelta = Mathf.Abs(MaxAngle) - _cumulatedMaxRotation;
								if(MaxAngle > 0)
								{
									_cachedTransform.Rotate(new Vector3(0, 0, 1), lastDelta);
								}
								else
								{
									_cachedTransform.Rotate(new Vector3(0, 0, 1), -lastDelta);
								}
								_stopped = true;
								_cumulatedRotation = 0;
								_cumulatedMaxRotation = 0;
								_rotationQueue[0] = false;
							}
							else//Has reached rotate degrees
							{
								// Rolling back both counters and adding only the remainder keeps
								// the leg counter equal to the degrees actually turned, not the
								// overshoot.
								_cumulatedRotation -= delta;
								_cumulatedMaxRotation -= delta;
								float lastDelta = Mathf.Abs(RotateDegree) - _cumulatedRotation;
								_cumulatedMaxRotation += lastDelta;
								if(RotateDegree > 0)
								{
									_cachedTransform.Rotate(new Vector3(0, 0, 1), lastDelta);
								}
								else
								{
									_cachedTransform.Rotate(new Vector3(0, 0, 1), -lastDelta);
								}
								_cumulatedRotation = 0;
								_rotationQueue[0] = false;

							}
						}
					}
					else
					{
						// Mirror of the forward branch with every turn negated; reaching the leg
						// limit here brings the object back to its start and clears _stopped.
						if(_cumulatedMaxRotation < Mathf.Abs(MaxAngle) && _cumulatedRotation < Mathf.Abs(RotateDegree))
						{
							if(RotateDegree > 0)
							{
								_cachedTransform.Rotate(new Vector3(0, 0, 1), -delta);
							}
							else
							{
								_cachedTransform.Rotate(new Vector3(0, 0, 1), delta);
							}
						}
						else    
						{
							if(_cumulatedMaxRotation >= Mathf.Abs(MaxAngle))//Has reached max
							{
								_cumulatedMaxRotation -= delta;
								float lastDelta = Mathf.Abs(MaxAngle) - _cumulatedMaxRotation;
								if(MaxAngle > 0)
								{
									_cachedTransform.Rotate(new Vector3(0, 0, 1), -lastDelta);
								}
								else
								{
									_cachedTransform.Rotate(new Vector3(0, 0, 1), lastDelta);
								}
								_stopped = false;
								_cumulatedRotation = 0;
								_cumulatedMaxRotation = 0;
								_rotationQueue[0] = false;
							}
							else//Has reached rotate degrees
							{
								_cumulatedRotation -= delta;
								_cumulatedMaxRotation -= delta;
								float lastDelta = Mathf.Abs(RotateDegree) - _cumulatedRotation;
								_cumulatedMaxRotation += lastDelta;
								if(RotateDegree > 0)
								{
									_cachedTransform.Rotate(new Vector3(0, 0, 1), -lastDelta);
								}
								else
								{
									_cachedTransform.Rotate(new Vector3(0, 0, 1), lastDelta);
								}
								_cumulatedRotation = 0;
								_rotationQueue[0] = false;								
							}

						}						
					}
				}
				else
				{
					_rotationQueue.RemoveAt(0);
				}
				break;

				case RotationType.Stop:

					if(!_stopped)
					{
						if(_rotationQueue[0])
						{
							float delta = Speed * Time.deltaTime;
							_cumulatedRotation += delta;
							_cumulatedMaxRotation += delta;
							if(_cumulatedMaxRotation < Mathf.Abs(MaxAngle) && _cumulatedRotation < Mathf.Abs(RotateDegree))
							{
								if(RotateDegree > 0)
								{
									_cachedTransform.Rotate(new Vector3(0, 0, 1), delta);
								}
								else
								{
									_cachedTransform.Rotate(new Vector3(0, 0, 1), -delta);
								}
							}
							else    
							{
								if(_cumulatedMaxRotation >= Mathf.Abs(MaxAngle))//Has reached max
								{
									_cumulatedMaxRotation -= delta;
									float lastDelta = Mathf.Abs(MaxAngle) - _cumulatedMaxRotation;
									if(MaxAngle > 0)
									{
										_cachedTransform.Rotate(new Vector3(0, 0, 1), lastDelta);
									}
									else
									{
										_cachedTransform.Rotate(new Vector3(0, 0, 1), -lastDelta);
									}
									// Counters are left untouched and this branch never clears
									// _stopped, so the object stays at MaxAngle while Type is
									// Stop.
									_stopped = true;
									_rotationQueue[0] = false;
								}
								else//Has reached rotate degrees
								{
									_cumulatedRotation -= delta;
									_cumulatedMaxRotation -= delta;
									float lastDelta = Mathf.Abs(RotateDegree) - _cumulatedRotation;
									_cumulatedMaxRotation += lastDelta;
									if(RotateDegree > 0)
									{
										_cachedTransform.Rotate(new Vector3(0, 0, 1), lastDelta);
									}
									else
									{
										_cachedTransform.Rotate(new Vector3(0, 0, 1), -lastDelta);
									}
									_cumulatedRotation = 0;

									_rotationQueue[0] = false;

								}
							}
					    
					}
					else
					{
						_rotationQueue.RemoveAt(0);
					}
				}
				else
				{
					// Once MaxAngle has been reached, every frame clears the queue, so moves
					// played afterwards are dropped.
					_rotationQueue.Clear();
				}
				break;
			}
		}
	}
}
