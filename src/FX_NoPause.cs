/*
 * Keeps a ParticleSystem animating while Time.timeScale is zero by simulating it with unscaled
 * time, then resumes normal playback once time runs again.
 */
using UnityEngine;


public class FX_NoPause : MonoBehaviour
{
	private ParticleSystem	_particle;
	private bool			_simulateOnce;

	private void			Awake()
	{
		_particle = GetComponent< ParticleSystem >();

		if (_particle == null)
		{
			enabled = false;
		}
	}

	private void			Update()
	{
		if (Time.timeScale == 0f)
		{
			_particle.Simulate(Time.unscaledDeltaTime, true, false);
			_simulateOnce = true;
		}
		else if (_simulateOnce)
		{
			_particle.Play(true);
			_simulateOnce = false;
		}
	}
}
