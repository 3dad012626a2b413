using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Class for the spawner object in the level.
/// 
/// Extends the level object
/// </summary>
public class Spawner : LevelObject 
{
    #region Public Members

    public float SpawnVelocity = 10f;

    /// <summary>
    /// Angle of the first spawn.
    /// </summary>
    [Range(0f, 360f)]
    public float Angle1;

    /// <summary>
    /// Angle of the next spawn.
    /// </summary>
    [Range(0f, 360f)]
    public float Angle2;
    public float SpawnRate;
    #endregion  // Public Members

    #region Private Members

    private float _lastSpawnTime;

    private Vector2 _direction1;
    private Vector2 _direction2;

    private bool _toggleDirection = true;
    #endregion  // Private Members

    #region Editor Functions
    /// <summary>
    /// Editor function for drawing the gizmos for direction.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.black;

        // The x angle is negated, but cos(-a) equals cos(a), so this is a plain unit vector at
        // Angle degrees.
        _direction1.x = Mathf.Cos(Mathf.Deg2Rad * -Angle1);
        _direction1.y = Mathf.Sin(Mathf.Deg2Rad * Angle1);

        _direction2.x = Mathf.Cos(Mathf.Deg2Rad * -Angle2);
        _direction2.y = Mathf.Sin(Mathf.Deg2Rad * Angle2);

        Gizmos.DrawRay(transform.position, _direction1);
        Gizmos.DrawRay(transform.position, _direction2);
    }
    #endregion

    #region Main Functions
    /// <summary>
    /// Function for spawning the object which are next in the queue
    /// </summary>
    /// <param name="boov">Boov to use as reference, but other boovs will use the same velocity</param>
    /// <param name="otherObjectsToSpawn">Other boovs which have not been deployed yet</param>
    /// <returns></returns>
    public bool Spawn(Boov boov, List<LevelObject> otherObjectsToSpawn)
    {
        // Spawns at most once per SpawnRate seconds. When the interval has not passed it returns
        // false and changes nothing.
        if (Time.time - _lastSpawnTime >= SpawnRate)
        {

            // Spawn the boov at the position where it is stated
            boov.CachedTransform.localPosition = new Vector3(CachedTransform.localPosition.x,
                                                             CachedTransform.localPosition.y,
                                                             0);

            // Calculate the angles for the boov (first grab the angles)
            _direction1.x = Mathf.Cos(Mathf.Deg2Rad * -Angle1);
            _direction1.y = Mathf.Sin(Mathf.Deg2Rad * Angle1);

            _direction2.x = Mathf.Cos(Mathf.Deg2Rad * -Angle2);
            _direction2.y = Mathf.Sin(Mathf.Deg2Rad * Angle2);

            // Pieces alternate between the two angles across the whole batch. The toggle also
            // carries over to the next call, so a batch of 3 goes 1, 2, 1 and the next batch
            // starts with 2.
            if (_toggleDirection)
            {
                // The launch is added to the current velocity, not set, so any existing motion is
                // kept.
                boov.CachedRigidBody.velocity += _direction1.normalized * SpawnVelocity;
                _toggleDirection = false;
            }
            else
            {
                boov.CachedRigidBody.velocity += _direction2.normalized * SpawnVelocity;
                _toggleDirection = true;
            }

            // Spawn the rest of the boovs
            foreach (LevelObject other in otherObjectsToSpawn)
            {
                // Spawn the boov at the position where it is stated
                other.CachedTransform.localPosition = new Vector3(CachedTransform.localPosition.x,
                                                                 CachedTransform.localPosition.y,
                                                                 0);
                if (_toggleDirection)
                {
                    other.CachedRigidBody.velocity += _direction1.normalized * SpawnVelocity;
                    _toggleDirection = false;
                }
                else
                {
                    other.CachedRigidBody.velocity += _direction2.normalized * SpawnVelocity;
                    _toggleDirection = true;
                }
            }

            _lastSpawnTime = Time.time;

            return true;
        }

        return false;
    }
    #endregion //Main Functions

}
