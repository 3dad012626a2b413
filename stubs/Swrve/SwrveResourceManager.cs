// Stand-in for the Swrve SDK's user resource manager (Swrve.ResourceManager.SwrveResourceManager): the user
// resources by uid, filled by SwrveSDK from its data file; null while there is no data.
using System.Collections.Generic;

namespace Swrve.ResourceManager
{
	public class SwrveResourceManager
	{
		public Dictionary<string, SwrveResource> UserResources;

		public SwrveResource GetResource(string uid)
		{
			SwrveResource resource = null;
			if (UserResources != null)
			{
				UserResources.TryGetValue(uid, out resource);
			}
			return resource;
		}
	}
}
