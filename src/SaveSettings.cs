/*
 * Writes a settings object's public fields to FilePrefs by reflection and reads them back under
 * keys of the form prefix_fieldName. Nested non-generic class fields recurse with the prefix
 * extended, so field b inside field a under SETTINGS is stored as SETTINGS_a_b. Save and Load
 * follow the same branches in the same order, so a change to one must be mirrored in the other.
 * MarkedChanged notifies listeners and then saves, and DeepCopy clones through BinaryFormatter.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[Serializable]
public class SaveSettings
{
	/// <summary>
	/// Root of every key this object writes; NonSerialized keeps it out of DeepCopy's binary
	/// stream.
	/// </summary>
	[NonSerialized]
	[Skip]
	protected string prefPrefix = "SETTINGS";

	public SaveSettings(string prefString)
	{
		prefPrefix = prefString;
	}

	/// <summary>
	/// The backing delegate is NonSerialized, so DeepCopy does not try to serialize the
	/// subscribers.
	/// </summary>
	[field: NonSerialized]
	public event Action OnSettingUpdated;

	public virtual void ApplySettings()
	{
	}

	public void MarkedChanged(bool save = true)
	{
		// Listeners run before the save, and they also run when save is false.
		EventHandlerExtensions.InvokeSafe(OnSettingUpdated);
		if (save)
		{
			// Always writes to the main player's prefs.
			Save(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData);
		}
	}

	public virtual void Save(PlatformPlayerData pData)
	{
		SaveObjectFieldsToPrefs(pData.prefs, prefPrefix, this);
	}

	private void SaveObjectFieldsToPrefs(FilePrefs prefs, string prefPrefix, object obj)
	{
		FieldInfo[] fields = obj.GetType().GetFields();
		for (int i = 0; i < fields.Length; i++)
		{
			SkipAttribute[] array = fields[i].GetCustomAttributes(typeof(SkipAttribute), inherit: false) as SkipAttribute[];
			if (array != null && array.Length != 0)
			{
				continue;
			}
			if (fields[i].FieldType == typeof(string))
			{
				// A null string is stored as empty.
				prefs.SetString(prefPrefix + "_" + fields[i].Name, ((string)fields[i].GetValue(obj)) ?? string.Empty);
				continue;
			}
			// Other non-generic class fields are walked recursively with a longer prefix. A null
			// field value makes the nested GetType call throw.
			if (fields[i].FieldType.IsClass && !fields[i].FieldType.IsGenericType)
			{
				SaveObjectFieldsToPrefs(prefs, prefPrefix + "_" + fields[i].Name, fields[i].GetValue(obj));
				continue;
			}
			if (fields[i].FieldType.IsEnum)
			{
				object value = fields[i].GetValue(obj);
				// Enums are stored as their integer value.
				int value2 = (int)Convert.ChangeType(value, typeof(int));
				prefs.SetInt(prefPrefix + "_" + fields[i].Name, value2);
			}
			else if (fields[i].FieldType.IsGenericType && typeof(SerializableList<,>) == fields[i].FieldType.GetGenericTypeDefinition())
			{
				object value3 = fields[i].GetValue(obj);
				string value4 = JsonUtility.ToJson(value3);
				prefs.SetString(prefPrefix + "_" + fields[i].Name, value4);
			}
			else
			{
				object value5 = fields[i].GetValue(obj);
				prefs.SetValue(prefPrefix + "_" + fields[i].Name, value5);
			}
		}
	}

	public virtual void Load(PlatformPlayerData pData, bool firstRun)
	{
		LoadObjectFieldsFromPrefs(pData.prefs, prefPrefix, this);
	}

	private void LoadObjectFieldsFromPrefs(FilePrefs prefs, string prefPrefix, object obj)
	{
		FieldInfo[] fields = obj.GetType().GetFields();
		for (int i = 0; i < fields.Length; i++)
		{
			SkipAttribute[] array = fields[i].GetCustomAttributes(typeof(SkipAttribute), inherit: false) as SkipAttribute[];
			DefaultValueAttribute[] array2 = fields[i].GetCustomAttributes(typeof(DefaultValueAttribute), inherit: false) as DefaultValueAttribute[];
			if (array != null && array.Length != 0)
			{
				continue;
			}
			if (fields[i].FieldType == typeof(string))
			{
				// The field's current value serves as the fallback, so a missing key leaves the
				// field unchanged.
				string text = prefs.GetString(prefPrefix + "_" + fields[i].Name, (string)fields[i].GetValue(obj));
				fields[i].SetValue(obj, text);
				continue;
			}
			if (fields[i].FieldType.IsClass && !fields[i].FieldType.IsGenericType)
			{
				LoadObjectFieldsFromPrefs(prefs, prefPrefix + "_" + fields[i].Name, fields[i].GetValue(obj));
				continue;
			}
			Type fieldType = fields[i].FieldType;
			if (fields[i].FieldType.IsEnum)
			{
				// The fallback is 1 unless DefaultValue gives another value. A stored number the
				// enum does not define, such as 9 for members 0 to 2, is replaced by the fallback.
				int num = 1;
				if (array2 != null && array2.Length > 0 && array2[0].Value != null)
				{
					num = (int)array2[0].Value;
				}
				int num2 = prefs.GetInt(prefPrefix + "_" + fields[i].Name, num);
				if (!Enum.IsDefined(fieldType, num2))
				{
					num2 = num;
				}
				object value = Enum.ToObject(fieldType, num2);
				fields[i].SetValue(obj, value);
			}
			else if (fields[i].FieldType.IsGenericType && typeof(SerializableList<,>) == fields[i].FieldType.GetGenericTypeDefinition())
			{
				// "NONE" marks a missing key, which leaves the field as it is.
				string @string = prefs.GetString(prefPrefix + "_" + fields[i].Name, "NONE");
				if (@string != "NONE")
				{
					object value2 = JsonUtility.FromJson(@string, fields[i].FieldType);
					fields[i].SetValue(obj, value2);
				}
			}
			else
			{
				// The fallback is a default instance, such as 0 or false, unless DefaultValue
				// overrides it; unlike the string branch, the current field value is ignored.
				object obj2 = Activator.CreateInstance(fieldType);
				if (array2 != null && array2.Length > 0 && array2[0].Value != null)
				{
					obj2 = array2[0].Value;
				}
				object value3 = prefs.GetValue(prefPrefix + "_" + fields[i].Name, obj2);
				fields[i].SetValue(obj, value3);
			}
		}
	}

	public SaveSettings DeepCopy()
	{
		using (MemoryStream serializationStream = new MemoryStream())
		{
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			// Serializes the whole object graph, so every subclass and nested field type must be
			// Serializable. Rewinding to 0 is needed before reading the stream back.
			binaryFormatter.Serialize(serializationStream, this);
			serializationStream.Position = 0L;
			return binaryFormatter.Deserialize(serializationStream) as SaveSettings;
		}
	}
}
