/*
 * Slides this object along world x or y by a fixed distance per played move, and can remove Boov
 * objects in its path. Translate is hooked to the move event and counts pending moves. Update
 * moves the object at Speed units per second, ending each move after Step and each leg after
 * Maximum. At the end of a leg it either stops or reverses Speed for the next leg. While moving,
 * it calls DestroyBoovsAhead every frame.
 */
using UnityEngine;

public class Translator : MonoBehaviour 
{
	public enum TranslationType
	{
		Stop,
		Return
	}
	public enum DirectionType
	{
		Vertical,
		Horizontal
	}
	
	public DirectionType Direction;
	public TranslationType Type;
	public float Maximum;
	public float Step;
	/// <summary>
	/// Its sign sets the direction; Return mode flips it at the end of every leg.
	/// </summary>
	public float Speed;
	public bool DestroysBoovs = true;
	
	private Transform _cachedTransform;
	private int _translationCounter;
	private float _cumulatedSteps;
	private float _cumulatedInnerSteps;
	private bool _stopped;
	
	void Awake()
	{
		LevelManager.Instance.OnMovePlayed += Translate;
		_cachedTransform = transform;
	}
	
	void OnDestroy()
	{
		LevelManager.Instance.OnMovePlayed -= Translate;
	}
	
	private void Translate()
	{		
		if(!_stopped)
		{
			_translationCounter++;
		}
	}
	
	void Update()
	{
		// The counters hold signed distances, so they are compared by magnitude.
		if(_translationCounter > 0 && Mathf.Abs(_cumulatedSteps) < Maximum && Mathf.Abs(_cumulatedInnerSteps) < Mathf.Abs(Step))
		{
			float delta = Speed * Time.deltaTime;
            _cumulatedInnerSteps += delta;
			_cumulatedSteps += delta;
			float lastDelta = Mathf.Abs(Maximum) - Mathf.Abs(_cumulatedSteps);
			if(lastDelta <= 0)
			{
				//Hack to make the movement stop exactly at the end
				if(Speed < 0)
				{
					lastDelta *= -1;
				}
				// On overshoot lastDelta is negative, and made positive above when Speed is
				// negative, so adding it shortens this frame's move to end exactly at Maximum.
				// With Speed -2, a total of -0.9 and delta -0.2, the total reads -1.1 and delta
				// becomes -0.1.
				delta += lastDelta;
				
				_translationCounter -= 1;
				if(Type == TranslationType.Return)
				{
					// Reversing Speed and clearing both counters makes the next leg travel back
					// over the same distance.
					Speed *= -1;
					_cumulatedSteps = 0;
					_cumulatedInnerSteps = 0;
				}
				else if(Type == TranslationType.Stop)
				{
					_stopped = true;
				}
			}
			else
			{
				lastDelta = Mathf.Abs(Step) - Mathf.Abs(_cumulatedInnerSteps);
				if(lastDelta <= 0)
				{
					//Hack to make the movement stop exactly at the end
					if(Speed < 0)
					{
						lastDelta *= -1;
					}
					
					_cumulatedSteps += lastDelta;
					delta += lastDelta;
					_cumulatedInnerSteps = 0;
					_translationCounter -= 1;
				}
			}
			if(Direction == DirectionType.Horizontal)
			{
				_cachedTransform.position = new Vector3(_cachedTransform.position.x + delta, _cachedTransform.position.y, _cachedTransform.position.z);	
			}
			else
			{
				_cachedTransform.position = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y + delta, _cachedTransform.position.z);
			}
            if(DestroysBoovs)
            {
                DestroyBoovsAhead(Direction, delta);
            }
		}
	}

    private void DestroyBoovsAhead(DirectionType direction, float offset)
    {
        Vector2 dir;
        // The cast direction follows the sign of this frame's movement on the active axis.
        if(direction == DirectionType.Horizontal)
        {
            if(offset > 0)
            {
                dir = Vector2.right;
            }
            else
            {
                dir = -Vector2.right;
            }
        }
        else
        {
            if(offset > 0)
            {
                dir = Vector2.up;
            }
            else
            {
                dir = -Vector2.up;
            }
        }

        Debug.DrawRay(transform.position, dir * 1f);
        // Circle cast of radius 0.3 reaching one unit ahead, with the layer mask passed as the
        // last argument.
        RaycastHit2D[] hits = Physics2D.CircleCastAll(WUnityExtensions.ToVector2(_cachedTransform.position), 0.3f, dir, 1, 11);

        foreach(RaycastHit2D hit in hits)
        {
            Boov boov = hit.collider.gameObject.GetComponent<Boov>();
            if(boov != null)
            {
                // If the Boov being removed is selected, the selection is cleared first; the Boov
                // is then recycled and a replacement spawned.
                if(LevelManager.Instance.SelectedBoovs.Contains(boov))
                {
                    LevelManager.Instance.ClearSelectedObjects();
                }
                boov.EffectStop(string.Empty, true);
                boov.CreateFoompEffect();
                LevelManager.Instance.RecycleObject(boov);
			    LevelManager.Instance.SpawnBoov(false);
            }
        }
    }
}
