// Stand-in for UnityEngine.WWW: reads file:// URLs and plain local paths; anything else (no network here) fails
// with an error string. Done at once; usable as a coroutine yield.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		byte[] mBytes;
		string mError;

		public WWW(string url)
		{
			string path = url.StartsWith("file://") ? url.Substring(7) : url.Contains("://") ? null : url;
			if (path == null)
				mError = "Cannot connect to destination host";
			else if (!File.Exists(path))
				mError = "Couldn't open file " + path;
			else
				mBytes = File.ReadAllBytes(path);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string error { get { return mError; } }
		public byte[] bytes { get { return mBytes ?? new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public AssetBundle assetBundle { get { return mError == null ? new AssetBundle() : null; } }

		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

		public void Dispose() { }
	}
}
