// Stand-in for UnityEngine.Rigidbody2D (2D body): keeps the velocity set on it and moves its transform by it at each
// physics step; forces and torque change the velocities (mass 1 by default); no gravity and no collision response.
// A body sleeps after half a second nearly still, as in Unity.
namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		private Vector2 _velocity;
		private Vector2 _force;
		private float _torque;
		private float _stillTime;

		public float angularVelocity;
		public float mass = 1f;
		public float gravityScale = 1f;
		public bool isKinematic;
		public bool fixedAngle;

		public Vector2 velocity
		{
			get { return _velocity; }
			set
			{
				_velocity = value;
				_stillTime = 0f;
			}
		}

		public void AddForce(Vector2 force)
		{
			_force += force;
			_stillTime = 0f;
		}

		public void AddTorque(float torque)
		{
			_torque += torque;
			_stillTime = 0f;
		}

		public bool IsAwake()
		{
			return _stillTime < 0.5f;
		}

		internal void Step(float dt)
		{
			if (!isKinematic)
			{
				_velocity += _force / mass * dt;
				angularVelocity += _torque / mass * dt * Mathf.Rad2Deg;
			}
			_force = Vector2.zero;
			_torque = 0f;
			if (fixedAngle)
			{
				angularVelocity = 0f;
			}
			bool still = _velocity.magnitude < 0.01f && System.Math.Abs(angularVelocity) < 2f;
			_stillTime = still ? _stillTime + dt : 0f;
			if (!IsAwake())
			{
				return;
			}
			Transform t = transform;
			t.position += (Vector3)(_velocity * dt);
			if (angularVelocity != 0f)
			{
				t.rotation = Quaternion.AngleAxis(angularVelocity * dt, Vector3.forward) * t.rotation;
			}
		}
	}
}
