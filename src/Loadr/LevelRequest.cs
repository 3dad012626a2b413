using UnityEngine;

namespace Loadr
{
	/// <summary>
	/// Once loaded, the level is entered by name, alone or on top of the open scenes.
	/// </summary>
	public interface LevelRequest : ResourceRequest
	{
		AsyncOperation LoadLevel();
		AsyncOperation LoadLevelAdditive();
	}
}
