// Stand-in for UnityEngine.ScriptableObject: data objects made by CreateInstance (Awake and OnEnable called).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = CreateBlank(type);
			if (!Serial.IsStub(type))
				Serial.Defaults(so);
			so.Wake();
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		internal static ScriptableObject CreateBlank(Type type)
		{
			return (ScriptableObject)Activator.CreateInstance(type, true);
		}

		internal void Wake()
		{
			Lifecycle.Send(this, "Awake");
			Lifecycle.Send(this, "OnEnable");
		}
	}
}
