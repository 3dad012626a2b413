/*
 * Flies a constantly spinning stick to each boov in a list, grants each a power on contact, then
 * slides it back and recycles it. FlyToBoovs assigns targets one at a time, Update moves toward
 * them and flags arrival, OnTriggerEnter2D hands out powers in order, and _returnStick switches
 * Update to retraction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SmekStick : LevelObject
{
    #region Public Memebrs

    /// <summary>
    /// Raised once the stick has slid back to its park position, just before it is recycled.
    /// </summary>
    public event Action OnStickReturned;

    public Transform StickSprite;

    public Vector3 Velocity;

    public GameObject ParticleFX;
    #endregion //Public Members

    #region Private Members

    private float _waitForSeconds = 1f;

    private float _spinSpeed = 3f;

    /// <summary>
    /// Starts true so FlyToBoovs can assign the first target at once; Update clears it while moving
    /// and sets it again on arrival.
    /// </summary>
    private bool _targetReached = true;
    
    private Transform _targetPosition;
    private GameObject _targetBoov;

    /// <summary>
    /// Index into PowersToGive of the power for the next boov touched; reset to zero when the stick
    /// returns.
    /// </summary>
    private int _powerIndex = 0;

    private bool _isPausing = false;

    private bool _movingToPosition = false;

    private bool _returnStick = false;

    private Vector3 _moveTarget;

    private List<string> _powersToGive;

    private GameObject _fx;
    private ParticleSystem _ps;
    #endregion //Private Members

    #region Getters & Setters

    public List<string> PowersToGive
    {
        get
        {
            return _powersToGive;
        }
        set
        {
            _powersToGive = value;
        }
    }
    #endregion //Getters & Setters

    #region LevelObject Override Functions

    public override void Reset()
    {
        base.Reset();

        CachedRigidBody.velocity = Vector3.zero;
    }

    #endregion //LevelObject Override Functions

    #region Main Functions

    private void Update()
    {
        // Rotation vector
        CachedTransform.Rotate(new Vector3(0, 0, 400f) * Time.deltaTime * _spinSpeed);

        // Push the stick to the boov to give the power
        if (_targetPosition != null && _movingToPosition)
        {
            _targetReached = false;
            // Keeps the stick's own z so only x and y track the boov; arrival is judged on the 2D
            // distance, within 0.2 units.
            _moveTarget = new Vector3(_targetPosition.position.x, _targetPosition.position.y, CachedTransform.position.z);
            CachedTransform.position =
                Vector3.SmoothDamp(CachedTransform.position, _moveTarget, ref Velocity, 0.2f);

            var distance = Vector2.Distance(_targetPosition.position, CachedTransform.position);
            if (distance <= 0.2f)
            {
                _movingToPosition = false;
                if (!_isPausing)
                    StartCoroutine(Wait());

                _targetReached = true;
            }
        }

        // Retract the stick
        if (_returnStick)
        {
            // Retracts horizontally to x = -4 at the current height, with a faster 0.1 s smoothing
            // time, and finishes within 0.1 units.
            _moveTarget = new Vector3(-4f, CachedTransform.position.y, CachedTransform.position.z);
            CachedTransform.position =
                Vector3.SmoothDamp(CachedTransform.position, _moveTarget, ref Velocity, 0.1f);

            var distance = Vector2.Distance(_moveTarget, CachedTransform.position);
            if (distance <= 0.1f)
            {
                _returnStick = false;

                // Reset the animation
                _powerIndex = 0;

                // Listeners run before the stick goes back to the pool.
                if (OnStickReturned != null)
                    OnStickReturned();
                LevelManager.Instance.RecycleObject(this);
            }

        }
    }

    /// <summary>
    /// Event handler when the stick has collided with the boov and triggers the power state
    /// </summary>
    /// <param name="other"></param>
    private void OnTriggerEnter2D(Collider2D other)
    {
        var boov = other.GetComponent<Boov>();
        // Check if the boov has been reached
        if (boov != null && boov.gameObject == _targetBoov)
        {
            // Cleared first so further trigger contacts with the same boov grant no second power.
            _targetBoov = null;

            _fx = (GameObject)Instantiate(ParticleFX);
            _fx.transform.parent = boov.CachedTransform;
            _fx.transform.localPosition = new Vector3(0,0,-3f);
            _ps = _fx.GetComponent<ParticleSystem>();
            // Tints the burst with the boov's original color; Stop then Play restarts it from the
            // beginning.
            _ps.startColor = GetRGB(boov.GetOriginalColor());
            _ps.Stop();
            _ps.Play();

            // Give the power to the boov
            boov.Power = (Boov.Powers)System.Enum.Parse(typeof(Boov.Powers), _powersToGive[_powerIndex]);
            // The k-th target boov touched receives the k-th name in PowersToGive; Enum.Parse
            // throws if a name is not a Boov.Powers member, and the list needs an entry for every
            // boov visited.
            _powerIndex++;

            Destroy(_fx.gameObject, _ps.duration);
        }
    }

    /// <summary>
    /// Maps each Boov color to a fixed display color; any value without a case, such as Rainbow,
    /// falls through to a transparent black Color.
    /// </summary>
    private Color GetRGB(Boov.Colors c)
    {
        switch (c)
        {
            case Boov.Colors.Purple:
                return new Color32(182, 27, 244, 255);
            case Boov.Colors.Red:
                return new Color32(245, 48, 43, 255);
            case Boov.Colors.Green:
                return new Color32(79, 207, 0, 255);
            case Boov.Colors.Yellow:
                return new Color32(246, 205, 14, 255);
            case Boov.Colors.Blue:
                return new Color32(0, 188, 255, 255);
            case Boov.Colors.Orange:
                return new Color32(255, 158, 30, 255);
            case Boov.Colors.Pink:
                return new Color32(255, 117, 198, 255);
            case Boov.Colors.DarkBlue:
                return new Color32(0, 92, 196, 255);
        }
        // Return nothing if there is no color. Should never reach this.
        return new Color();
    }
    #endregion //Main Functions
    
    #region Stick Animation

    /// <summary>
    /// Animation for the stick
    /// </summary>
    /// <param name="boovs"></param>
    /// <returns></returns>
    IEnumerator FlyToBoovs(List<Boov> boovs)
    {
        // Visits boovs in list order, waiting each time until the previous target is reached
        // before assigning the next; with an empty list the stick retracts immediately.
        for(int i = 0; i < boovs.Count; i++)
        {
            while(!_targetReached) // Just wait until we can continue
                yield return null;

            _targetPosition = boovs[i].gameObject.transform;
            _targetBoov = boovs[i].gameObject;
            _movingToPosition = true;
            _targetReached = false;
        }

        // when we are at the last boov, just wait until we traveled to it
        while(!_targetReached)
            yield return null;

        // Finally return the stick when we are done
        _returnStick = true;
    }

    /// <summary>
    /// Pause the stick for some time
    /// </summary>
    /// <returns></returns>
    IEnumerator Wait()
    {
        _isPausing = true;

        // Holds _isPausing true for _waitForSeconds, one second by default.
        yield return new WaitForSeconds(_waitForSeconds);

        _isPausing = false;
    }
    #endregion //Stick Animation
}
