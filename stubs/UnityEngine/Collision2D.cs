// Stand-in for UnityEngine.Collision2D (the argument of 2D collision messages): the other object and the relative
// velocity of the two bodies (Physics2D raises the messages).
namespace UnityEngine
{
	public class Collision2D
	{
		public GameObject gameObject { get; }
		public Vector2 relativeVelocity { get; }

		internal Collision2D(GameObject other, Vector2 velocity)
		{
			gameObject = other;
			relativeVelocity = velocity;
		}
	}
}
