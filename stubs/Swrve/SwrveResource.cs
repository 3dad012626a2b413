// Stand-in for the Swrve SDK's SwrveResource (Swrve.ResourceManager): one user resource, its attributes as text,
// read converted to the type asked for.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Swrve.ResourceManager
{
	public class SwrveResource
	{
		public Dictionary<string, string> Attributes;

		public SwrveResource(Dictionary<string, string> attributes)
		{
			Attributes = attributes;
		}

		public T GetAttribute<T>(string key, T defaultValue)
		{
			string value;
			if (!Attributes.TryGetValue(key, out value))
			{
				return defaultValue;
			}
			try
			{
				return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}
	}
}
