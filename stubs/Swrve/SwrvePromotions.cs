// Stand-in for the Swrve SDK's promotions namespace (Swrve.Resources.Promotions), which MapScreen imports but takes
// no type from; the namespace needs one member to exist.
namespace Swrve.Resources.Promotions
{
	internal static class PromotionsNamespace
	{
	}
}
