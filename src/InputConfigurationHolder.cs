/*
 * Serializable string-to-string store of input configuration entries, which recreates its
 * dictionary if it is null before an add.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class InputConfigurationHolder
{
	public Dictionary<string, string> inputConfigurationSettings;

	public InputConfigurationHolder()
	{
		inputConfigurationSettings = new Dictionary<string, string>();
	}

	public bool HasData()
	{
		if (inputConfigurationSettings != null && inputConfigurationSettings.Count > 0)
		{
			return true;
		}
		return false;
	}

	public void AddElement(string key, string value)
	{
		if (inputConfigurationSettings == null)
		{
			inputConfigurationSettings = new Dictionary<string, string>();
		}
		// Dictionary.Add throws ArgumentException on a duplicate key, so each key can be added
		// only once.
		inputConfigurationSettings.Add(key, value);
	}
}
