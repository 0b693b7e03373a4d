/*
 * Sends all JSON serialization and deserialization through JsonConvert and passes the same shared
 * _settings object to every call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

public static class JsonHelper
{
	private static JsonSerializerSettings _settings;

	public static string SerializeObject(object value, Formatting formatting = Formatting.None)
	{
		return JsonConvert.SerializeObject(value, formatting, JsonHelper._settings);
	}

	public static object DeserializeObject(string value, Type type)
	{
		return JsonConvert.DeserializeObject(value, type, JsonHelper._settings);
	}

	public static T DeserializeObject<T>(string value)
	{
		return JsonConvert.DeserializeObject<T>(value, JsonHelper._settings);
	}
}
