// Stand-in engine internals: which fields the engine serializes (used by Instantiate and JsonUtility).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

#pragma warning disable SYSLIB0050 // the engine's own serializer reads [Serializable] and [NonSerialized]

namespace UnityEngine
{
	internal static class SerializationRules
	{
		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly Dictionary<Type, FieldInfo[]> _cache = new Dictionary<Type, FieldInfo[]>();

		// Public or [SerializeField] fields, not static, readonly or [NonSerialized], of a serializable type; base classes first.
		public static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] fields;
			lock (_cache)
			{
				if (_cache.TryGetValue(type, out fields))
				{
					return fields;
				}
			}
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
			{
				chain.Insert(0, t);
			}
			List<FieldInfo> list = new List<FieldInfo>();
			foreach (Type t in chain)
			{
				foreach (FieldInfo f in t.GetFields(AnyInstance))
				{
					if (IsSerialized(f))
					{
						list.Add(f);
					}
				}
			}
			fields = list.ToArray();
			lock (_cache)
			{
				_cache[type] = fields;
			}
			return fields;
		}

		// The engine's own object classes, whose state is not copied as fields.
		public static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject);
		}

		private static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0)
			{
				return false;
			}
			if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null)
			{
				return false;
			}
			return IsSerializableType(f.FieldType, true);
		}

		public static bool IsSerializableType(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
			}
			if (typeof(Delegate).IsAssignableFrom(t))
			{
				return false;
			}
			if (t.Assembly == typeof(Object).Assembly)
			{
				// The stand-ins' data classes are serializable as the libraries they stand for mark theirs.
				return true;
			}
			if (t.IsAbstract || t.IsInterface || t == typeof(object))
			{
				return false;
			}
			if (t.Namespace == "UnityEngine")
			{
				return true;
			}
			string ns = t.Namespace ?? string.Empty;
			return (t.Attributes & TypeAttributes.Serializable) != 0 && !ns.StartsWith("System") && !typeof(IEnumerable).IsAssignableFrom(t);
		}
	}
}
