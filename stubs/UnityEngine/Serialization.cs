// Part of the engine stand-in: Unity's serialization rules as the stand-in needs them - which fields a scene object,
// prefab or asset keeps (public or [SerializeField]; stand-in classes keep all their fields), copying them for
// Instantiate, the never-null defaults of serialized lists, arrays, strings and classes, and reading JSON assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
	internal static class Serial
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		/// <summary>
		/// Nested plain-class fields are followed only seven levels deep here, while Unity's
		/// serializer follows them to a depth of ten.
		/// </summary>
		const int MaxDepth = 7;
		static readonly Assembly sStubs = typeof(Object).Assembly;
		static Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

		internal static bool IsStub(Type t) { return t.Assembly == sStubs; }

		static bool IsCore(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(ScriptableObject) || t == typeof(object);
		}

		internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static bool IsSystem(Type t) { return t.Assembly == typeof(object).Assembly || t.Assembly.GetName().Name.StartsWith("System"); }

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
			if (IsList(t))
				return IsElement(t.GetGenericArguments()[0]);
			if (IsSystem(t) || t.IsInterface || t.IsAbstract || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t))
				return false;
			// Here any struct outside the system assemblies counts as serializable, with or
			// without [Serializable]; Unity serializes custom structs only when they carry that
			// attribute.
			return t.IsValueType || t.IsSerializable;
		}

		static bool IsElement(Type t) { return !t.IsArray && !IsList(t) && IsSerializableType(t); }

		// Fields an Instantiate copy keeps: serialized fields of game classes, every field of stand-in classes.
		internal static FieldInfo[] Fields(Type type)
		{
			if (sFields.TryGetValue(type, out FieldInfo[] found))
				return found;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsCore(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if (f.IsNotSerialized && !IsStub(t) || typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					if (IsStub(t) || IsSerialized(f))
						list.Add(f);
				}
			}
			found = list.ToArray();
			sFields[type] = found;
			return found;
		}

		static bool IsSerialized(FieldInfo f)
		{
			return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType);
		}

		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in Fields(src.GetType()))
			{
				object v = f.GetValue(src);
				f.SetValue(dst, IsStub(f.DeclaringType) ? CopyLoose(v, map) : Copy(v, f.FieldType, map, depth));
			}
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o && !Object.Alive(o))
				return null;
			return v is Object o2 && map != null && map.TryGetValue(o2, out Object mapped) ? mapped : v;
		}

		// Stand-in state: references into the cloned tree re-pointed, collections copied, the rest shared.
		static object CopyLoose(object v, Dictionary<Object, Object> map)
		{
			if (v is Array a)
			{
				Array copy = (Array)a.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (v != null && IsList(v.GetType()))
			{
				IList copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (object item in (IList)v)
					copy.Add(Remap(item, map));
				return copy;
			}
			if (v is ICollection && v.GetType().IsGenericType)
				return Activator.CreateInstance(v.GetType(), v);
			return Remap(v, map);
		}

		static object Copy(object v, Type type, Dictionary<Object, Object> map, int depth)
		{
			if (v == null)
				return Default(type, depth);
			if (v is Object || v is string || type.IsPrimitive || type.IsEnum)
				return Remap(v, map);
			if (type.IsArray)
			{
				Array a = (Array)v;
				Type et = type.GetElementType();
				Array copy = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++)
					copy.SetValue(Copy(a.GetValue(i), et, map, depth), i);
				return copy;
			}
			if (IsList(type))
			{
				Type et = type.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v)
					copy.Add(Copy(item, et, map, depth));
				return copy;
			}
			if (IsStub(v.GetType()) || depth >= MaxDepth)
				return v;
			object obj = v.GetType().IsValueType ? v : New(v.GetType());
			CopyFields(v, obj, map, depth + 1);
			return obj;
		}

		static object New(Type t)
		{
			if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		// What a serialized null becomes after a Unity load: empty arrays, lists and strings, new plain classes.
		internal static object Default(Type type, int depth)
		{
			if (type == typeof(string))
				return "";
			if (type.IsArray)
				return Array.CreateInstance(type.GetElementType(), 0);
			if (IsList(type))
				return Activator.CreateInstance(type);
			if (typeof(Object).IsAssignableFrom(type) || type.IsValueType || IsStub(type) || depth >= MaxDepth)
				return null;
			object obj = New(type);
			Defaults(obj, depth + 1);
			return obj;
		}

		internal static void Defaults(object target, int depth = 0)
		{
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (IsStub(f.DeclaringType))
					continue;
				object v = f.GetValue(target);
				if (v == null)
					f.SetValue(target, Default(f.FieldType, depth));
				else if (!f.FieldType.IsValueType && !(v is Object) && !(v is string) && !(v is IEnumerable) && !IsStub(v.GetType()) && depth < MaxDepth)
					Defaults(v, depth + 1);
			}
		}

		internal static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Flags);
				if (f != null && !f.IsStatic)
					return f;
			}
			return null;
		}

		internal static void SetFields(object target, JsonElement obj)
		{
			foreach (JsonProperty p in obj.EnumerateObject())
			{
				FieldInfo f = FindField(target.GetType(), p.Name);
				if (f != null)
					f.SetValue(target, FromJson(p.Value, f.FieldType));
			}
		}

		internal static object FromJson(JsonElement e, Type t)
		{
			if (e.ValueKind == JsonValueKind.Null || e.ValueKind == JsonValueKind.Undefined)
				return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string))
				return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t.IsEnum)
				return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
			if (t == typeof(bool))
				return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0;
			if (t.IsPrimitive || t == typeof(decimal))
			{
				string s = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
				return Convert.ChangeType(double.Parse(s, CultureInfo.InvariantCulture), t, CultureInfo.InvariantCulture);
			}
			if (t.IsArray || IsList(t))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(FromJson(item, et));
				if (!t.IsArray)
					return list;
				Array a = Array.CreateInstance(et, list.Count);
				list.CopyTo(a, 0);
				return a;
			}
			if (typeof(Object).IsAssignableFrom(t))
			{
				if (e.ValueKind == JsonValueKind.String)
					return Resources.Load(e.GetString(), t);
				if (typeof(ScriptableObject).IsAssignableFrom(t) && e.ValueKind == JsonValueKind.Object)
				{
					ScriptableObject so = ScriptableObject.CreateBlank(t);
					SetFields(so, e);
					Defaults(so);
					so.Wake();
					return so;
				}
				return null;
			}
			object obj = New(t);
			if (e.ValueKind == JsonValueKind.Object)
				SetFields(obj, e);
			return obj;
		}
	}
}
