// Stand-in for UnityEngine.TextAsset: a file's text, loaded by Resources.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] mBytes;

		public TextAsset() { mBytes = new byte[0]; }

		internal TextAsset(string name, byte[] bytes)
		{
			mName = name;
			mBytes = bytes;
		}

		public string text { get { return Encoding.UTF8.GetString(mBytes); } }
	}
}
