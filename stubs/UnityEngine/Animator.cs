// Stand-in for UnityEngine.Animator: keeps its parameters (by name; triggers stay set until reset, as no state machine
// consumes them), speed, update mode and controller, and the state last played: Play sets the current state ("Base
// Layer." when no layer is named) and GetCurrentAnimatorStateInfo reports it, with normalized time advancing by speed on
// the animator's clock (states have no clips here, so last 1 s, as an empty Unity state).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private Dictionary<int, float> _params = new Dictionary<int, float>();
		private string _state = "";
		private float _stateTime;
		private float _since = float.NaN;
		private float _speed = 1f;

		public AnimatorUpdateMode updateMode;
		public RuntimeAnimatorController runtimeAnimatorController;

		public static int StringToHash(string name)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(name);
			return (int)Crc32.Compute(bytes, 0, bytes.Length);
		}

		public float speed
		{
			get { return _speed; }
			set
			{
				_stateTime = StateTime();
				_since = Now();
				_speed = value;
			}
		}

		public void SetBool(string name, bool value) { _params[StringToHash(name)] = value ? 1f : 0f; }
		public bool GetBool(string name) { return _params.TryGetValue(StringToHash(name), out float v) && v != 0f; }
		public void SetTrigger(string name) { _params[StringToHash(name)] = 1f; }
		public void ResetTrigger(string name) { _params[StringToHash(name)] = 0f; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			_state = stateName.Contains(".") ? stateName : "Base Layer." + stateName;
			_stateTime = float.IsInfinity(normalizedTime) ? 0f : normalizedTime;
			_since = Now();
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo(_state, StateTime());
		}

		private float Now()
		{
			return updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;
		}

		// The current state began with the animator, or at the last Play.
		private float StateTime()
		{
			if (float.IsNaN(_since))
			{
				_since = Now();
			}
			return _stateTime + (Now() - _since) * _speed;
		}
	}
}
