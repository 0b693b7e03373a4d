/*
 * Turns display names into uppercase localization keys.
 */
using System;
using UnityEngine;

public static class TextUtils
{
	/// <summary>
	/// For example, "Main Menu" becomes "MAIN_MENU".
	/// </summary>
	public static string ToUpperUnderscored(this string input)
	{
		return input.ToUpper().Replace(" ", "_");
	}

	public static string LocalizationKey(string weirdKey)
	{
		if (weirdKey != null)
		{
			// Five exact controller names map to fixed keys, and "Nintendo Switch" gets a HANDHELD
			// key.
			if (weirdKey == "Nintendo Joy-Con (Dual)")
			{
				return "NINTENDO_JOY_CON_DUAL";
			}
			if (weirdKey == "Nintendo Switch")
			{
				return "NINTENDO_SWITCH_HANDHELD";
			}
			if (weirdKey == "Nintendo Joy-Con (L)")
			{
				return "NINTENDO_JOY_CON_L";
			}
			if (weirdKey == "Nintendo Joy-Con (R)")
			{
				return "NINTENDO_JOY_CON_R";
			}
			if (weirdKey == "Nintendo Pro Controller")
			{
				return "NINTENDO_PRO_CONTROLLER";
			}
		}
		// Any other name is only uppercased, with its spaces kept, so "Left Stick" becomes "LEFT
		// STICK".
		return weirdKey.ToUpper();
	}
}
