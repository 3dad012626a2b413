// Stand-in for UnityEngine.Random (engine random numbers): one seedable generator; setting seed restarts its sequence.
namespace UnityEngine
{
	public static class Random
	{
		private static int _seed = System.Environment.TickCount;
		private static System.Random _rng = new System.Random(_seed);

		public static int seed
		{
			get { return _seed; }
			set { InitState(value); }
		}

		public static void InitState(int seed)
		{
			_seed = seed;
			// A given seed yields System.Random's sequence, not the numbers Unity's own generator
			// gives for that seed.
			_rng = new System.Random(seed);
		}

		public static float value { get { return (float)(_rng.Next(0, 16777217) / 16777216.0); } }

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		public static int Range(int min, int max)
		{
			return max > min ? min + _rng.Next(max - min) : min;
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				double a = _rng.NextDouble() * 2.0 * System.Math.PI;
				double r = System.Math.Sqrt(_rng.NextDouble());
				return new Vector2((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)));
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f)
					{
						return v;
					}
				}
			}
		}
	}
}
