/*
 * Async-feedback request whose Load returns a yield instruction coroutines can wait on.
 */
using Async;
using UnityEngine;

namespace Loadr
{
	public interface ResourceRequest : AsyncFeedback
	{
		YieldInstruction Load();
	}
}
