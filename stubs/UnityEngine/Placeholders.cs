// Part of the engine stand-in for the missing scenes and prefabs: every null inspector reference of a built object
// (public or [SerializeField] field of a GameObject or Component type) gets a blank placeholder - a child GameObject
// named after the field, carrying the component; a null asset field (material, texture, ...) gets a blank one;
// serialized lists, arrays and strings start empty and an AnimationCurve is a linear 0..1 curve over 1 s.
// Placeholders are filled in turn, down to Depth levels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Placeholders
	{
		public static int Depth = 2;
		static Dictionary<Type, Type> sConcrete = new Dictionary<Type, Type>();

		public static void Fill(GameObject root)
		{
			bool asset = root.mIsAsset;
			if (asset)
				Lifecycle.sAssetMode++;
			Lifecycle.sSuspend++;
			try
			{
				foreach (Component c in root.GetComponentsInChildren<Component>(true))
					FillComponent(c, Depth);
			}
			finally
			{
				Lifecycle.sSuspend--;
				if (asset)
					Lifecycle.sAssetMode--;
			}
			if (!asset && Lifecycle.sSuspend == 0 && root.activeInHierarchy)
				Lifecycle.Activate(root);
		}

		static void FillComponent(Component c, int depth)
		{
			if (!(c is MonoBehaviour) || Serial.IsStub(c.GetType()))
				return;
			Serial.Defaults(c);
			foreach (FieldInfo f in Serial.Fields(c.GetType()))
			{
				// A field hidden in the inspector was never set there: it stays as the code leaves it.
				if (Serial.IsStub(f.DeclaringType) || f.IsDefined(typeof(HideInInspector), true))
					continue;
				Type t = f.FieldType;
				object v = f.GetValue(c);
				if (t == typeof(AnimationCurve))
				{
					if (v == null || ((AnimationCurve)v).length == 0)
						f.SetValue(c, AnimationCurve.Linear(0f, 0f, 1f, 1f));
				}
				else if ((t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) && !Object.Alive(v as Object))
				{
					Object placeholder = Make(c.gameObject, f.Name, t, depth);
					if (placeholder != null)
						f.SetValue(c, placeholder);
				}
				else if (typeof(Object).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t) && !Object.Alive(v as Object))
				{
					Object asset = MakeAsset(t);
					if (asset != null)
					{
						asset.name = f.Name;
						f.SetValue(c, asset);
					}
				}
			}
		}

		static Object Make(GameObject owner, string name, Type t, int depth)
		{
			Type ct = t == typeof(GameObject) || t == typeof(Transform) ? t : Concrete(t);
			if (ct == null)
				return null;
			GameObject child = new GameObject(name);
			child.transform.SetParent(owner.transform, false);
			if (t == typeof(GameObject))
				return child;
			if (t == typeof(Transform))
				return child.transform;
			Component comp = child.AddComponent(ct);
			if (depth > 0)
				foreach (Component c in child.mComponents.ToArray())
					FillComponent(c, depth - 1);
			return comp;
		}

		// A blank asset (material, texture, ...): the first public constructor that accepts default arguments.
		static Object MakeAsset(Type t)
		{
			if (t.IsAbstract)
				return null;
			foreach (ConstructorInfo ctor in t.GetConstructors())
			{
				try
				{
					object[] args = ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
					return (Object)ctor.Invoke(args);
				}
				catch (TargetInvocationException)
				{
				}
			}
			return null;
		}

		internal static Type Concrete(Type t)
		{
			if (!t.IsAbstract && !t.IsInterface)
				return t;
			if (sConcrete.TryGetValue(t, out Type found))
				return found;
			found = Engine.AllTypes()
				.Where(x => !x.IsAbstract && !x.IsGenericTypeDefinition && t.IsAssignableFrom(x))
				.OrderBy(x => x.FullName, StringComparer.Ordinal).FirstOrDefault();
			sConcrete[t] = found;
			return found;
		}
	}
}
