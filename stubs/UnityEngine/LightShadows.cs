// Stand-in for UnityEngine.LightShadows (a light's shadow mode; kept, nothing drawn).
namespace UnityEngine
{
	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2
	}
}
