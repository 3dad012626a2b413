// Stand-in for the UnityEngine.UI namespace: the game names it in using directives but calls none of its types, so
// this marker only makes the namespace exist.
namespace UnityEngine.UI
{
	internal static class UINamespace
	{
	}
}
