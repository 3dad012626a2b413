// Stand-in for UnityEngine.Texture (base of the textures): size and addressing mode, kept. Nothing is drawn.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int mWidth;
		internal int mHeight;

		public TextureWrapMode wrapMode;

		public int width { get { return mWidth; } }
		public int height { get { return mHeight; } }
	}
}
