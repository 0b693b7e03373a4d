using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

/// <summary>
/// Deep copy of serializable data (moves, hits, effects, AI settings): every nested object, array and
/// collection is copied, while references to engine objects (assets, prefabs, ScriptableObjects) are
/// kept as they are. Fields marked NonSerialized start at their default, as after saving and loading,
/// unless copyNonSerialized is set. Shared and circular references stay shared in the copy.
/// </summary>
public static class CloneObject
{
	static readonly Dictionary<Type, FieldInfo[]> _fieldsCache = new Dictionary<Type, FieldInfo[]>();

	public static object Clone(object source, bool copyNonSerialized = false)
	{
		return Copy(source, new Dictionary<object, object>(ReferenceComparer.Instance), copyNonSerialized);
	}

	static object Copy(object source, Dictionary<object, object> copies, bool copyNonSerialized)
	{
		if (source == null)
		{
			return null;
		}

		Type type = source.GetType();
		if (IsKeptAsIs(type))
		{
			return source;
		}

		object copy;
		if (!type.IsValueType && copies.TryGetValue(source, out copy))
		{
			return copy;
		}

		if (type.IsArray)
		{
			return CopyArray((Array)source, copies, copyNonSerialized);
		}

		if (type.IsGenericType && source is IDictionary)
		{
			IDictionary sourceDict = (IDictionary)source;
			IDictionary dict = (IDictionary)Activator.CreateInstance(type);
			copies[source] = dict;
			foreach (DictionaryEntry entry in sourceDict)
			{
				dict.Add(Copy(entry.Key, copies, copyNonSerialized), Copy(entry.Value, copies, copyNonSerialized));
			}
			return dict;
		}

		if (type.IsGenericType && source is IList)
		{
			IList sourceList = (IList)source;
			IList list = (IList)Activator.CreateInstance(type);
			copies[source] = list;
			foreach (object item in sourceList)
			{
				list.Add(Copy(item, copies, copyNonSerialized));
			}
			return list;
		}

		copy = RuntimeHelpers.GetUninitializedObject(type);
		if (!type.IsValueType)
		{
			copies[source] = copy;
		}

		FieldInfo[] fields = GetFields(type);
		for (int i = 0; i < fields.Length; i++)
		{
			FieldInfo field = fields[i];
			if (field.IsNotSerialized && !copyNonSerialized)
			{
				continue;
			}
			field.SetValue(copy, Copy(field.GetValue(source), copies, copyNonSerialized));
		}

		return copy;
	}

	static Array CopyArray(Array source, Dictionary<object, object> copies, bool copyNonSerialized)
	{
		Array copy = (Array)source.Clone();
		copies[source] = copy;

		Type elementType = source.GetType().GetElementType();
		if (IsKeptAsIs(elementType))
		{
			return copy;
		}

		int[] index = new int[source.Rank];
		for (int i = 0, count = source.Length; i < count; i++)
		{
			int rest = i;
			for (int d = source.Rank - 1; d >= 0; d--)
			{
				int length = source.GetLength(d);
				index[d] = source.GetLowerBound(d) + rest % length;
				rest /= length;
			}
			copy.SetValue(Copy(source.GetValue(index), copies, copyNonSerialized), index);
		}

		return copy;
	}

	/// <summary>
	/// Immutable values, engine objects, types and delegates are shared, not copied.
	/// </summary>
	static bool IsKeptAsIs(Type type)
	{
		return type.IsPrimitive
			|| type.IsEnum
			|| type == typeof(string)
			|| type == typeof(decimal)
			|| type == typeof(DateTime)
			|| type == typeof(TimeSpan)
			|| typeof(UnityEngine.Object).IsAssignableFrom(type)
			|| typeof(Delegate).IsAssignableFrom(type)
			|| typeof(MemberInfo).IsAssignableFrom(type);
	}

	static FieldInfo[] GetFields(Type type)
	{
		FieldInfo[] fields;
		lock (_fieldsCache)
		{
			if (_fieldsCache.TryGetValue(type, out fields))
			{
				return fields;
			}
		}

		List<FieldInfo> list = new List<FieldInfo>();
		for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
		{
			list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
		}
		fields = list.ToArray();

		lock (_fieldsCache)
		{
			_fieldsCache[type] = fields;
		}
		return fields;
	}

	sealed class ReferenceComparer : IEqualityComparer<object>
	{
		public static readonly ReferenceComparer Instance = new ReferenceComparer();

		public new bool Equals(object x, object y)
		{
			return ReferenceEquals(x, y);
		}

		public int GetHashCode(object obj)
		{
			return RuntimeHelpers.GetHashCode(obj);
		}
	}
}
