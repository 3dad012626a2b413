/*
 * Switches an obstacle among a list of circle-collider states, one visible at a time, after a set
 * number of played moves, with a short shrink-and-grow transition. Awake validates and hides the
 * states, then shows the first or a random one. UpdateSizing is hooked to the move event; it
 * counts moves and appends the next state chosen by GetNextIndex to a queue. Update takes queued
 * states one at a time. It scales the current object toward a middle size for the first half of
 * TransitionDuration, swaps the active objects, then scales the new one from the middle back to
 * its own scale.
 */
using UnityEngine;
using System.Collections.Generic;

public class SizingStatesObstacles : MonoBehaviour 
{
    public enum Type
    {
        Stop,
        Return,
        Loop,
        Random
    }

    /// <summary>
    /// Should be all wanted states in ascending order...
    /// </summary>
    public List<State> States;
    [System.Serializable]
    public class State
    {
        public CircleCollider2D Collider;
        public GameObject StateGameObject { get; set; }
        public Vector3 OriginalLocalScale { get; set; }
        public int Index { get; set; }
    }

    private State _currentState;
    private State _targetState;
    /// <summary>
    /// Pending states in the order they will be shown, filled by UpdateSizing and consumed by
    /// Update.
    /// </summary>
    private List<State> _futureStates = new List<State>();

    /// <summary>
    /// Copied into the private duration in Awake only; later changes to this field are not read.
    /// </summary>
    public float TransitionDuration = 0.5f;
    private float _transitionDuration = 0.5f;
    private Vector3 _firstStateMiddleScale;
    private Vector3 _secondStateMiddleScale;
    private float _transitionHalfDuration = 0.25f;
    private float _currentAnimTime;
    private float _animStartTime;

    private bool _gameObjectSwitchMade;

    public Type SwapingType;
    private bool _returning;

    public int TurnsBetweenSizings;
    private int _currentTurnsBetweenSizings;



    void Awake()
    {
        // Fewer than two states, or any state without a collider, disables the component before it
        // subscribes to moves, so nothing ever animates.
        if(States.Count < 2)
        {
            enabled = false;
            return;
        }

        for(int i = 0; i < States.Count; i++)
        {
            if(States[i].Collider == null)
            {
                enabled = false;
                return;
            }

            States[i].StateGameObject = States[i].Collider.gameObject;
            States[i].StateGameObject.SetActive(false);
            States[i].OriginalLocalScale = States[i].StateGameObject.transform.localScale;
            States[i].Index = i;
        }

        if(LevelManager.Instance)
        {
            LevelManager.Instance.OnMovePlayed += UpdateSizing;
        }

        _currentTurnsBetweenSizings = TurnsBetweenSizings;

        if(SwapingType != Type.Random)
            _currentState = States[0];
        else
            _currentState = States[Random.Range(0, States.Count)];

        _currentState.StateGameObject.SetActive(true);

        _transitionDuration = TransitionDuration;
        _transitionHalfDuration = _transitionDuration / 2;
        // Starting the clock at the full duration marks the component as idle, so the first Update
        // looks for queued states instead of animating.
        _currentAnimTime = _transitionDuration;
    }

    void Update()
    {   
      if(_currentAnimTime < _transitionDuration)
      {
          // Time is measured from _animStartTime rather than summed per frame. Vector3.Lerp clamps
          // its parameter, so the final frame past the duration still lands exactly on the
          // original scale.
          _currentAnimTime = Time.time - _animStartTime;

          if(_currentAnimTime < _transitionHalfDuration)
          {
              _currentState.StateGameObject.transform.localScale = Vector3.Lerp(_currentState.OriginalLocalScale, _firstStateMiddleScale, _currentAnimTime / _transitionHalfDuration);
          }
          else
          {
              // The swap happens once per transition, on the first frame past the half point, even
              // if a long frame skips the first half entirely.
              if(!_gameObjectSwitchMade)
              {
                  _gameObjectSwitchMade = true;
                  States[_currentState.Index].StateGameObject.SetActive(false);
                  _currentState = _targetState;
                  States[_currentState.Index].StateGameObject.SetActive(true);
                  // Clearing the target lets GetNextIndex fall back to the shown state when no
                  // transition is pending.
                  _targetState = null;

              }
              _currentState.StateGameObject.transform.localScale = Vector3.Lerp(_secondStateMiddleScale, _currentState.OriginalLocalScale, (_currentAnimTime - _transitionHalfDuration) / _transitionHalfDuration);
          }

      }
      else
      {
            if(_futureStates.Count > 0)
            {
                _targetState = _futureStates[0];
                _futureStates.Remove(_targetState);
                float radiusA = _currentState.Collider.radius * _currentState.OriginalLocalScale.x;
                float radiusB = _targetState.Collider.radius * _targetState.OriginalLocalScale.x;
                // Both middle scales make each circle's radius equal the average of the two radii,
                // so the objects match in size at the swap. Radius 0.5 at scale 1 and radius 0.5
                // at scale 2 give radii 0.5 and 1, a middle of 0.75, and middle scales of 1.5 for
                // both. Only the x scale is read, and the result is applied uniformly.
                float firstStateMiddleScaleMagnitude = (radiusA + ((radiusB - radiusA) / 2)) / radiusA * _currentState.OriginalLocalScale.x;
                float secondStateMiddleScaleMagnitude = (radiusB + ((radiusA - radiusB) / 2)) / radiusB * _targetState.OriginalLocalScale.x;
                _firstStateMiddleScale = new Vector3(firstStateMiddleScaleMagnitude, firstStateMiddleScaleMagnitude, firstStateMiddleScaleMagnitude);
                _secondStateMiddleScale = new Vector3(secondStateMiddleScaleMagnitude, secondStateMiddleScaleMagnitude, secondStateMiddleScaleMagnitude);
                _gameObjectSwitchMade = false;
                _currentAnimTime = 0;
                _animStartTime = Time.time;
            }

       }      

    }

    void OnDestroy()
    {
        if(LevelManager.Instance)
        {
            LevelManager.Instance.OnMovePlayed -= UpdateSizing;
        }
    }

    private void UpdateSizing()
    {
        if(States.Count <= 1)
            return;

        // The counter is reloaded after each change, so a change is queued on every
        // (TurnsBetweenSizings + 1)th move: with 2, the third move queues one.
        if(_currentTurnsBetweenSizings <= 0)
        {
            _futureStates.Add(States[GetNextIndex()]);
            _currentTurnsBetweenSizings = TurnsBetweenSizings;
        }
        else
        {
            _currentTurnsBetweenSizings--;
        }
    }

    private int GetNextIndex()
    {
        if(States.Count <= 1)
            return _currentState.Index;

        // Chains from the newest pending choice, then the state being transitioned to, then the
        // shown one, so several quick moves queue successive steps rather than the same one.
        int nextIndex = _futureStates.Count > 0 ? _futureStates[_futureStates.Count - 1].Index : _targetState != null ? _targetState.Index : _currentState.Index;
        switch(SwapingType)
        {
            case Type.Loop:
            // Loop wraps to index 0 after the last state: 0, 1, 2, 0 for three states.
            if(nextIndex >= States.Count - 1)
            {
                nextIndex = 0;
            }
            else
            {
                nextIndex++;
            }

            break;
            case Type.Return:
            // Return bounces between the ends, giving 0, 1, 2, 1, 0, 1, and keeps the direction in
            // _returning between calls.
            if(_returning)
            {
                if(nextIndex <= 0)
                {
                    _returning = false;
                    nextIndex++;
                }
                else
                {
                    nextIndex--;
                }
            }
            else
            {
                if(nextIndex >= States.Count - 1)
                {
                    _returning = true;
                    nextIndex--;
                }
                else
                {
                    nextIndex++;
                }
            }

            break;
            case Type.Stop:
            // At the last index Stop keeps returning it, so later entries repeat the final state.
            if(nextIndex < States.Count - 1)
            {
                nextIndex++;
            }
            break;
            case Type.Random:
            // Any index except that of the shown state is picked, whatever is queued; the count
            // guard above ensures at least two states, so the loop can end.
            do
            {
                nextIndex = Random.Range(0, States.Count);
            }
            while(nextIndex == _currentState.Index);
            break;
        }
        return nextIndex;
    }
}
