// Stand-in for UnityEngine.Light: keeps its shadow mode. Nothing is lit.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public LightShadows shadows;
	}
}
