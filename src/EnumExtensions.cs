using System;
using System.ComponentModel;
using System.Reflection;

/// <summary>
/// Helpers on the game's enums: the text of a member's [Description] and the int value of the
/// player-slot enums.
/// </summary>
public static class EnumExtensions
{
	/// <summary>
	/// The member's [Description] text, or its name when it has none.
	/// </summary>
	public static string GetDescription(this Enum value)
	{
		string name = value.ToString();
		FieldInfo field = value.GetType().GetField(name);
		if (field != null)
		{
			DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
			if (attribute != null)
			{
				return attribute.Description;
			}
		}

		return name;
	}

	public static int ToInt(this PlayerIndex playerIndex)
	{
		return (int)playerIndex;
	}

	public static int ToInt(this CharacterControllerType controllerType)
	{
		return (int)controllerType;
	}
}
