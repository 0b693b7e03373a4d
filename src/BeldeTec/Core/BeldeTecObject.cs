/*
 * Wraps a string-keyed BeldeTecData dictionary as a JSON message whose event name is stored under
 * "event". Add replaces an existing key, nested objects are stored as their raw dictionaries so
 * they serialize inline, and FromJson and ToJson convert through JsonHelper.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeldeTec.Core
{
	public class BeldeTecObject
	{
		protected BeldeTecData _data;

		public BeldeTecObject()
		{
			_data = new BeldeTecData();
		}

		public BeldeTecObject(string type)
		{
			_data = new BeldeTecData();
			_data.Add("event", type);
		}

		public BeldeTecObject(IDictionary<string, object> data)
		{
			_data = new BeldeTecData(data);
		}

		public BeldeTecObject(BeldeTecData data)
		{
			_data = data;
		}

		public string GetEventType()
		{
			return GetString("event");
		}

		public string ToJson()
		{
			return JsonHelper.SerializeObject(_data, Formatting.None);
		}

		public bool ContainsKey(string key)
		{
			return _data.ContainsKey(key);
		}

		public string GetString(string key)
		{
			// A value that is present but not a string, such as a number, yields null; GetAsString
			// converts it instead.
			if (_data.ContainsKey(key) && _data[key] is string)
			{
				return _data[key].ToString();
			}
			return null;
		}

		public BeldeTecObject Add(string key, object value)
		{
			if (_data.ContainsKey(key))
			{
				_data.Remove(key);
			}
			_data.Add(key, value);
			return this;
		}

		public BeldeTecObject AddString(string key, string value)
		{
			return Add(key, value);
		}

		public BeldeTecObject AddObject(string key, BeldeTecObject obj)
		{
			return Add(key, obj._data);
		}

		public object Get(string key)
		{
			if (_data.ContainsKey(key)) {
				return _data [key];
			}
			return null;
		}

		public string GetAsString(string key)
		{
			var result = Get(key);
			if (result != null)
			{
				return result.ToString();
			}
			else
			{
				return null;
			}
		}

		public bool GetBool(string key)
		{
			// Convert.ToBoolean returns false for a missing key, since Get gives null.
			return Convert.ToBoolean(Get(key));
		}

		public static BeldeTecObject FromJson(string message)
		{
			BeldeTecData obj =  JsonHelper.DeserializeObject<BeldeTecData>(message);
			return new BeldeTecObject(obj);
		}
	}
}
