// Stand-in for UnityEngine.Shader: a named shader. Find gives the same Shader object for a name each time.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> sByName = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			Shader s;
			if (!sByName.TryGetValue(name, out s) || s == null)
			{
				s = new Shader();
				s.name = name;
				sByName[name] = s;
			}
			return s;
		}
	}
}
