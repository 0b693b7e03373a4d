// Stand-in for UnityEngine.JsonUtility: JSON of the fields the engine serializes (public or [SerializeField]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
		{
			ContractResolver = new EngineFieldsResolver(),
			Converters = { new ObjectReferenceConverter() },
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Culture = System.Globalization.CultureInfo.InvariantCulture
		};

		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
			{
				return string.Empty;
			}
			Type t = obj.GetType();
			if (t.IsPrimitive || obj is string || t.IsArray || obj is IList)
			{
				return "{}";
			}
			JsonSerializer serializer = JsonSerializer.Create(_settings);
			JObject json = SerializeFields(obj, serializer);
			return json.ToString(prettyPrint ? Formatting.Indented : Formatting.None);
		}

		public static object FromJson(string json, Type type)
		{
			if (typeof(Object).IsAssignableFrom(type))
			{
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
			}
			object obj = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			// Null or empty JSON still returns a new default instance here, whereas Unity returns
			// null.
			if (!string.IsNullOrEmpty(json))
			{
				obj = Populate(json, obj);
			}
			return obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			// A null target is ignored here, whereas Unity throws ArgumentNullException for it.
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null)
			{
				return;
			}
			Populate(json, objectToOverwrite);
		}

		private static object Populate(string json, object target)
		{
			JsonSerializer serializer = JsonSerializer.Create(_settings);
			// Malformed JSON throws Newtonsoft's JsonReaderException here, where Unity throws
			// ArgumentException.
			JObject data = JObject.Parse(json);
			foreach (FieldInfo f in SerializationRules.SerializedFields(target.GetType()))
			{
				JToken token;
				if (data.TryGetValue(f.Name, out token))
				{
					f.SetValue(target, token.ToObject(f.FieldType, serializer));
				}
			}
			return target;
		}

		private static JObject SerializeFields(object obj, JsonSerializer serializer)
		{
			JObject json = new JObject();
			foreach (FieldInfo f in SerializationRules.SerializedFields(obj.GetType()))
			{
				object value = f.GetValue(obj) ?? DefaultFor(f.FieldType);
				json[f.Name] = value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer);
			}
			return json;
		}

		// The engine writes a missing string as "", a missing list as [] and a missing class as its default fields.
		private static object DefaultFor(Type t)
		{
			if (t == typeof(string))
			{
				return string.Empty;
			}
			if (t.IsArray)
			{
				return Array.CreateInstance(t.GetElementType(), 0);
			}
			if (typeof(Object).IsAssignableFrom(t))
			{
				return null;
			}
			if (t.GetConstructor(Type.EmptyTypes) != null)
			{
				return Activator.CreateInstance(t);
			}
			return null;
		}

		// Contracts that hold the engine-serialized fields of a type, nested types included.
		private sealed class EngineFieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				return new List<MemberInfo>(SerializationRules.SerializedFields(objectType));
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = true;
				property.Writable = true;
				FieldInfo field = (FieldInfo)member;
				property.ValueProvider = new DefaultingValueProvider(field, property.ValueProvider);
				return property;
			}
		}

		private sealed class DefaultingValueProvider : IValueProvider
		{
			private readonly FieldInfo _field;
			private readonly IValueProvider _inner;

			public DefaultingValueProvider(FieldInfo field, IValueProvider inner)
			{
				_field = field;
				_inner = inner;
			}

			public object GetValue(object target)
			{
				return _inner.GetValue(target) ?? DefaultFor(_field.FieldType);
			}

			public void SetValue(object target, object value)
			{
				_inner.SetValue(target, value);
			}
		}

		// An engine object is written by its instance id and, as it cannot be looked up, read back as none.
		private sealed class ObjectReferenceConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType);
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				Object o = value as Object;
				writer.WriteStartObject();
				writer.WritePropertyName("instanceID");
				writer.WriteValue(o ? o.GetInstanceID() : 0);
				writer.WriteEndObject();
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				JToken.Load(reader);
				return null;
			}
		}
	}
}
