/*
 * Loads assets from Unity's Resources folders, reporting progress each frame. Level requests
 * resolve at once and leave the scene load to the caller.
 */
using System.Collections;
using UnityEngine;
namespace Loadr.Providers
{
	public class UnityResourcesProvider : ResourceProvider
	{
		public UnityResourcesProvider ()
		{}

		public IEnumerator LoadAsset (string name, AssetRequestCompleter completer)
		{
			var request = Resources.LoadAsync(name);
			while(!request.isDone){
				completer.Update(request.progress);
				yield return null;
			}
			// A missing asset resolves with null rather than being rejected.
			completer.Resolve(request.asset);
			yield break;
		}

		public IEnumerator LoadLevel (string name, LevelRequestCompleter completer)
		{
			completer.Resolve();
			yield break;
		}
	}
}
