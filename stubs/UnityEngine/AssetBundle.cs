// Stand-in for UnityEngine.AssetBundle: a bundle with nothing real in it (every asset is missing).
using System;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		internal AssetBundle() { }

		public Object LoadAsset(string name, Type type) { return null; }

		public Object[] LoadAllAssets(Type type) { return new Object[0]; }

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest request = new AssetBundleRequest();
			request.mDone = true;
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects) { mDestroyed = true; }
	}
}
