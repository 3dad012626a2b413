/*
 * Keeps the particles' start rotation at its initial value minus the root's Z rotation, so that
 * new particles counter the root's turn.
 */
using UnityEngine;

public class VFXRotation : MonoBehaviour
{
	public ParticleSystem Particle;
	public Transform Root;
	
	private float _initialRotation;
	
	// Use this for initialization
	void Awake ()
	{
		_initialRotation = Particle.startRotation * Mathf.Rad2Deg;
	}
	
	void Update()
	{
		// startRotation is in radians, so it is compared in degrees. Example: an initial 90
		// degrees with the root at 30 gives 60 degrees.
		if ( Particle.startRotation * Mathf.Rad2Deg != _initialRotation - Root.eulerAngles.z )
		{
			Particle.startRotation = (_initialRotation - Root.eulerAngles.z) * Mathf.Deg2Rad;
		}
	}
}
