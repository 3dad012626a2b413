// Part of the MonoBehaviour stand-in: script messages found by name through reflection (private and inherited too),
// cached per type, and SendMessage delivery.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static Dictionary<(Type, string), MethodInfo[]> sMethods = new Dictionary<(Type, string), MethodInfo[]>();

		// All methods of that name with 0 or 1 parameters, most derived first.
		internal static MethodInfo[] Methods(Type type, string name)
		{
			if (sMethods.TryGetValue((type, name), out MethodInfo[] found))
				return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo mi in t.GetMethods(Flags))
				{
					if (mi.Name != name || mi.IsGenericMethodDefinition || mi.GetParameters().Length > 1)
						continue;
					if (mi.IsVirtual && list.Exists(m => m.GetBaseDefinition() == mi.GetBaseDefinition()))
						continue;
					list.Add(mi);
				}
			}
			found = list.ToArray();
			sMethods[(type, name)] = found;
			return found;
		}

		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			MethodInfo none = null, one = null;
			foreach (MethodInfo mi in Methods(type, name))
			{
				ParameterInfo[] ps = mi.GetParameters();
				if (ps.Length == 0)
					none = none ?? mi;
				else if (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))
					one = one ?? mi;
			}
			return value != null ? one ?? none : none ?? one;
		}

		internal static object Call(MethodInfo mi, object target, object value)
		{
			try
			{
				return mi.Invoke(target, mi.GetParameters().Length == 0 ? null : new object[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		internal static void Call(Action action)
		{
			try
			{
				action();
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static bool Send(GameObject go, string name, object value)
		{
			if (!Object.Alive(go) || !go.activeInHierarchy)
				return false;
			bool received = false;
			foreach (Component c in go.mComponents.ToArray())
			{
				if (!(c is MonoBehaviour) || c.mDestroyed)
					continue;
				MethodInfo mi = FindMethod(c.GetType(), name, value);
				if (mi == null)
					continue;
				received = true;
				Call(mi, c, value);
			}
			return received;
		}
	}
}
