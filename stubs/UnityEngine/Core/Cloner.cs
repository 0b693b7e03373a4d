// Stand-in engine internals: Instantiate's copy of a GameObject hierarchy, a ScriptableObject or another object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private const int MaxDepth = 10;
		private static readonly object Skip = new object();

		private sealed class RefComparer : IEqualityComparer<object>
		{
			public new bool Equals(object a, object b)
			{
				return ReferenceEquals(a, b);
			}

			public int GetHashCode(object o)
			{
				return RuntimeHelpers.GetHashCode(o);
			}
		}

		public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (!original)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Dictionary<object, object> map = new Dictionary<object, object>(new RefComparer());
			GameObject srcGo = original as GameObject;
			Component srcComponent = original as Component;
			if (srcComponent != null)
			{
				srcGo = srcComponent.gameObject;
			}
			if (srcGo == null)
			{
				return CloneAsset(original, map);
			}

			GameObject clone;
			Lifecycle.Suspended++;
			try
			{
				List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
				clone = CloneTree(srcGo, null, map, pairs);
				foreach (KeyValuePair<Component, Component> pair in pairs)
				{
					CopyObjectFields(pair.Key, pair.Value, map);
				}
				clone.name = srcGo.name + "(Clone)";
				Transform t = clone.transform;
				if (position.HasValue)
				{
					t.SetParent(parent, false);
					t.position = position.Value;
					t.rotation = rotation.Value;
				}
				else if (worldSpace)
				{
					t.position = srcGo.transform.position;
					t.rotation = srcGo.transform.rotation;
					t.SetParent(parent, true);
				}
				else if (parent != null)
				{
					t.SetParent(parent, false);
				}
				else
				{
					t.position = srcGo.transform.position;
					t.rotation = srcGo.transform.rotation;
				}
			}
			finally
			{
				Lifecycle.Suspended--;
			}
			Lifecycle.ActivateTree(clone);
			return srcComponent != null ? (Object)map[srcComponent] : clone;
		}

		private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name, true);
			go.SetActive(src.activeSelf);
			map[src] = go;
			map[src.transform] = go.transform;
			go.layer = src.layer;
			go.tag = src.tag;
			go.isStatic = src.isStatic;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			foreach (Component c in src.ComponentList)
			{
				if (c is Transform || c._destroyed)
				{
					continue;
				}
				Component copy = go.AttachNew(c.GetType());
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
				Behaviour b = c as Behaviour;
				if (b != null)
				{
					((Behaviour)copy)._enabled = b._enabled;
				}
			}
			foreach (Transform child in src.transform.Children)
			{
				CloneTree(child.gameObject, go.transform, map, pairs);
			}
			return go;
		}

		private static Object CloneAsset(Object original, Dictionary<object, object> map)
		{
			Type type = original.GetType();
			Object copy;
			Lifecycle.Suspended++;
			try
			{
				if (type.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) != null)
				{
					copy = (Object)Activator.CreateInstance(type, true);
				}
				else
				{
					copy = (Object)RuntimeHelpers.GetUninitializedObject(type);
					copy.TakeNewInstanceId();
				}
				map[original] = copy;
				CopyObjectFields(original, copy, map);
				copy.name = original.name + "(Clone)";
			}
			finally
			{
				Lifecycle.Suspended--;
			}
			ScriptableObject so = copy as ScriptableObject;
			if (so != null)
			{
				ScriptableObject.CallMessage(so, "Awake");
				ScriptableObject.CallMessage(so, "OnEnable");
			}
			return copy;
		}

		// Game classes: serialized fields as the engine copies them. Stand-in classes: all their fields, as the engine copies native state.
		private static void CopyObjectFields(object src, object dst, Dictionary<object, object> map)
		{
			if (src.GetType().Assembly != typeof(Object).Assembly)
			{
				CopySerialized(src, dst, map, 0);
				return;
			}
			CopyAllFields(src, dst, map, 0);
		}

		private static void CopyAllFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			for (Type t = src.GetType(); t != null && t != typeof(object) && !SerializationRules.IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(AnyInstance))
				{
					if (f.IsStatic || f.IsLiteral)
					{
						continue;
					}
					object value = CopyAll(f.GetValue(src), map, depth);
					if (!ReferenceEquals(value, Skip))
					{
						f.SetValue(dst, value);
					}
				}
			}
		}

		private static void CopySerialized(object src, object dst, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in SerializationRules.SerializedFields(src.GetType()))
			{
				object value = CopyValue(f.GetValue(src), map, depth);
				if (!ReferenceEquals(value, Skip))
				{
					f.SetValue(dst, value);
				}
			}
		}

		private static object CopyValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null)
			{
				return null;
			}
			Object o = value as Object;
			if (!ReferenceEquals(o, null))
			{
				object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string)
			{
				return value;
			}
			if (depth >= MaxDepth)
			{
				return Skip;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object element = CopyValue(array.GetValue(i), map, depth + 1);
					copy.SetValue(ReferenceEquals(element, Skip) ? null : element, i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
				{
					object element = CopyValue(item, map, depth + 1);
					list.Add(ReferenceEquals(element, Skip) ? null : element);
				}
				return list;
			}
			if (t.IsValueType)
			{
				CopySerialized(value, value, map, depth + 1);
				return value;
			}
			if (IsStandInData(t))
			{
				return CopyAll(value, map, depth);
			}
			if (!SerializationRules.IsSerializableType(t, false))
			{
				return Skip;
			}
			object instance = NewInstance(t);
			CopySerialized(value, instance, map, depth + 1);
			return instance;
		}

		// A stand-in's field: objects remapped, delegates left out (the engine does not copy them), stand-in data
		// copied deeply with shared references kept shared, game data by the engine's rules, anything else kept.
		private static object CopyAll(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null)
			{
				return null;
			}
			object mapped;
			if (map.TryGetValue(value, out mapped))
			{
				return mapped;
			}
			Type t = value.GetType();
			if (value is Object || t.IsPrimitive || t.IsEnum || value is string || t.IsValueType)
			{
				return value;
			}
			if (value is Delegate)
			{
				return Skip;
			}
			if (depth >= MaxDepth)
			{
				return value;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				map[value] = copy;
				for (int i = 0; i < array.Length; i++)
				{
					object element = CopyAll(array.GetValue(i), map, depth + 1);
					copy.SetValue(ReferenceEquals(element, Skip) ? null : element, i);
				}
				return copy;
			}
			if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
			{
				if (value is IList)
				{
					IList list = (IList)Activator.CreateInstance(t);
					map[value] = list;
					foreach (object item in (IList)value)
					{
						object element = CopyAll(item, map, depth + 1);
						list.Add(ReferenceEquals(element, Skip) ? null : element);
					}
					return list;
				}
				IDictionary dict = (IDictionary)Activator.CreateInstance(t);
				map[value] = dict;
				foreach (DictionaryEntry e in (IDictionary)value)
				{
					object element = CopyAll(e.Value, map, depth + 1);
					dict[e.Key] = ReferenceEquals(element, Skip) ? null : element;
				}
				return dict;
			}
			if (IsStandInData(t))
			{
				object instance = NewInstance(t);
				map[value] = instance;
				CopyAllFields(value, instance, map, depth + 1);
				return instance;
			}
			if (SerializationRules.IsSerializableType(t, false))
			{
				object copy = CopyValue(value, map, depth + 1);
				return ReferenceEquals(copy, Skip) ? value : copy;
			}
			return value;
		}

		// A class of the stand-ins, or a game class that derives from one (as a state machine's actions do).
		private static bool IsStandInData(Type t)
		{
			for (Type b = t; b != null; b = b.BaseType)
			{
				if (b.Assembly == typeof(Object).Assembly)
				{
					return true;
				}
			}
			return false;
		}

		private static object NewInstance(Type t)
		{
			return t.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: RuntimeHelpers.GetUninitializedObject(t);
		}
	}
}
