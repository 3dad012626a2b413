// Stand-in for UnityEngine.AnimationCurve (engine curve): keys sorted by time, evaluated as cubic Hermite segments
// with the keys' tangents, clamped to the first and last key outside their range.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		private readonly List<Keyframe> _keys = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return _keys.ToArray(); }
			set
			{
				_keys.Clear();
				if (value != null)
				{
					_keys.AddRange(value);
					_keys.Sort((a, b) => a.time.CompareTo(b.time));
				}
			}
		}

		public int length { get { return _keys.Count; } }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		// Adds a key whose tangent is the slope between its neighbours (flat at either end); -1 if a key has that time.
		public int AddKey(float time, float value)
		{
			int i = 0;
			while (i < _keys.Count && _keys[i].time < time)
			{
				i++;
			}
			if (i < _keys.Count && _keys[i].time == time)
			{
				return -1;
			}
			float tangent = 0f;
			if (i > 0 && i < _keys.Count)
			{
				tangent = (_keys[i].value - _keys[i - 1].value) / (_keys[i].time - _keys[i - 1].time);
			}
			_keys.Insert(i, new Keyframe(time, value, tangent, tangent));
			return i;
		}

		public float Evaluate(float time)
		{
			int n = _keys.Count;
			if (n == 0)
			{
				return 0f;
			}
			if (time <= _keys[0].time)
			{
				return _keys[0].value;
			}
			if (time >= _keys[n - 1].time)
			{
				return _keys[n - 1].value;
			}
			int i = 1;
			while (_keys[i].time < time)
			{
				i++;
			}
			Keyframe k0 = _keys[i - 1];
			Keyframe k1 = _keys[i];
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float dt = k1.time - k0.time;
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * k0.outTangent * dt
				+ (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * k1.inTangent * dt;
		}
	}
}
