// Stand-in for UnityEngine.RenderTexture: a render target of a size and format; active is the current target.
// Nothing is drawn into it.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public RenderTextureFormat format;
		public int depth;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			mWidth = width;
			mHeight = height;
			this.depth = depth;
			this.format = format;
		}

		public void Release() { }
	}
}
