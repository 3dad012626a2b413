// Stand-in for UnityEngine.RuntimeAnimatorController: the controller asset an Animator runs (kept, not run).
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}
}
