// Stand-in for UnityEngine.ParticleSystem: keeps its start settings and its play state on the scaled clock. Play starts
// (or resumes) it, Pause and Simulate hold it, Stop ends it; a system that does not loop stops by itself once its delay,
// duration and particle lifetime have passed. The stand-in's systems do not loop and do not play on their own unless
// told to. The with-children forms apply to every ParticleSystem below. No particle is made or drawn.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private enum State
		{
			Stopped,
			Playing,
			Paused
		}

		private State _state;
		private float _elapsed;
		private float _since;

		public float duration = 5f;
		public bool loop;
		public float startDelay;
		public float startLifetime = 5f;
		public float startSpeed = 5f;
		public float startSize = 1f;
		public float startRotation;
		public Color startColor = Color.white;

		private float Elapsed
		{
			get { return _state == State.Playing ? _elapsed + Time.time - _since : _elapsed; }
		}

		private State Current
		{
			get
			{
				if (_state == State.Playing && !loop && Elapsed >= startDelay + duration + startLifetime)
				{
					_state = State.Stopped;
					_elapsed = 0f;
				}
				return _state;
			}
		}

		public bool isPlaying { get { return Current == State.Playing; } }
		public bool isStopped { get { return Current == State.Stopped; } }
		public bool isPaused { get { return Current == State.Paused; } }

		public float time
		{
			get
			{
				if (Current == State.Stopped)
				{
					return 0f;
				}
				float t = Mathf.Max(0f, Elapsed - startDelay);
				return loop ? Mathf.Repeat(t, duration) : Mathf.Min(t, duration);
			}
		}

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				if (p.Current != State.Playing)
				{
					p._since = Time.time;
					p._state = State.Playing;
				}
			}
		}

		public void Pause(bool withChildren = true)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				if (p.Current == State.Playing)
				{
					p._elapsed = p.Elapsed;
					p._state = State.Paused;
				}
			}
		}

		public void Stop(bool withChildren = true)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				p._state = State.Stopped;
				p._elapsed = 0f;
			}
		}

		public void Clear(bool withChildren = true)
		{
		}

		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				p._elapsed = (restart ? 0f : p.Elapsed) + t;
				p._state = State.Paused;
			}
		}

		private ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[] { this };
		}
	}
}
