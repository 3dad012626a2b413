/*
 * A named resource that Load starts loading, followed through its AsyncFeedback state.
 */
using Async;
using UnityEngine;

namespace Bundlr
{
	public interface ResourceRequest : AsyncFeedback
	{
		string Name { get; }
		YieldInstruction Load();
	}
}
