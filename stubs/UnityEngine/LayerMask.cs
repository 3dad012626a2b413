// Stand-in for UnityEngine.LayerMask: layer names to numbers - Unity's built-in layers and the project's own "UItemp"
// (the first user layer, 8); -1 for a name with no layer, as Unity.
namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly string[] sNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "UItemp" };

		public static int NameToLayer(string layerName)
		{
			return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(sNames, layerName);
		}
	}
}
