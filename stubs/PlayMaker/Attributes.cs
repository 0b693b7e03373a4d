// Stand-in for PlayMaker's action attributes (editor hints kept as data) and the enums they take.
using System;

namespace HutongGames.PlayMaker
{
	public enum UIHint
	{
		None,
		TextArea,
		Variable
	}

	public enum VariableType
	{
		Unknown = -1,
		Float,
		Int,
		Bool,
		GameObject,
		String,
		Vector2,
		Vector3,
		Color,
		Rect,
		Material,
		Texture,
		Quaternion,
		Object,
		Array,
		Enum
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideTypeFilterAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ObjectTypeAttribute : Attribute
	{
		public ObjectTypeAttribute(Type objectType)
		{
			ObjectType = objectType;
		}

		public Type ObjectType { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class UIHintAttribute : Attribute
	{
		public UIHintAttribute(UIHint hint)
		{
			Hint = hint;
		}

		public UIHint Hint { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute(string category)
		{
			Category = category;
		}

		public string Category { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ArrayEditorAttribute : Attribute
	{
		public ArrayEditorAttribute(VariableType variableType, string elementName = "", int fixedSize = 0, int minSize = 0, int maxSize = 65536)
		{
			VariableType = variableType;
			ElementName = elementName;
			FixedSize = fixedSize;
			MinSize = minSize;
			MaxSize = maxSize;
		}

		public VariableType VariableType { get; private set; }

		public string ElementName { get; private set; }

		public int FixedSize { get; private set; }

		public int MinSize { get; private set; }

		public int MaxSize { get; private set; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string text)
		{
			Text = text;
		}

		public string Text { get; private set; }
	}
}
