/*
 * Converts bool and nullable bool for Newtonsoft.Json, writing true and false as the integers 1
 * and 0 and a null value as JSON null.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

public class BoolConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(bool) || objectType == typeof(bool?);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		if (reader.Value == null)
		{
			return null;
		}
		// Convert.ToBoolean turns the 1 or 0 that WriteJson produces back into true or false, and
		// a JSON boolean passes through unchanged.
		return Convert.ToBoolean(reader.Value);
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		if (value == null)
		{
			writer.WriteValue(default(bool?));
		}
		else
		{
			writer.WriteValue(Convert.ToInt32(value));
		}
	}
}
