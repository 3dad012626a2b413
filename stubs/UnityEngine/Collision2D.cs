// Stand-in for UnityEngine.Collision2D (the argument of 2D collision messages). The stand-in raises no collision
// messages, so none is ever made; the type exists for the game's message handlers.
namespace UnityEngine
{
	public class Collision2D
	{
		public GameObject gameObject { get; }
		public Vector2 relativeVelocity { get; }
	}
}
