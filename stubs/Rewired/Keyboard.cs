// Stand-in for Rewired's Keyboard: one element per key, the element id being the key's KeyCode number.
using System.Collections.Generic;

namespace Rewired
{
	public sealed class Keyboard : Controller
	{
		internal const int RightShift = 303;
		internal const int LeftShift = 304;
		internal const int RightControl = 305;
		internal const int LeftControl = 306;
		internal const int RightAlt = 307;
		internal const int LeftAlt = 308;
		internal const int RightCommand = 309;
		internal const int LeftCommand = 310;

		private static readonly object[] NamedKeys =
		{
			8, "Backspace", 9, "Tab", 12, "Clear", 13, "Return", 19, "Pause", 27, "Escape", 32, "Space",
			39, "Quote", 44, "Comma", 45, "Minus", 46, "Period", 47, "Slash", 59, "Semicolon", 61, "Equals",
			91, "Left Bracket", 92, "Backslash", 93, "Right Bracket", 96, "Back Quote", 127, "Delete",
			266, "Keypad Period", 267, "Keypad Divide", 268, "Keypad Multiply", 269, "Keypad Minus",
			270, "Keypad Plus", 271, "Keypad Enter", 272, "Keypad Equals",
			273, "Up Arrow", 274, "Down Arrow", 275, "Right Arrow", 276, "Left Arrow",
			277, "Insert", 278, "Home", 279, "End", 280, "Page Up", 281, "Page Down",
			300, "Numlock", 301, "Caps Lock", 302, "Scroll Lock",
			RightShift, "Right Shift", LeftShift, "Left Shift", RightControl, "Right Control", LeftControl, "Left Control",
			RightAlt, "Right Alt", LeftAlt, "Left Alt", RightCommand, "Right Command", LeftCommand, "Left Command",
			316, "Print", 319, "Menu"
		};

		private static ControllerElementIdentifier[] _keys;

		internal Keyboard()
			: base(0, "Keyboard", "Keyboard", ControllerType.Keyboard)
		{
		}

		public override IList<ControllerElementIdentifier> ElementIdentifiers
		{
			get { return Keys; }
		}

		internal static IList<ControllerElementIdentifier> Keys
		{
			get
			{
				if (_keys == null)
				{
					_keys = BuildKeys();
				}
				return _keys;
			}
		}

		/// <summary>
		/// Letters, digits, keypad digits and F1 to F15 by range, the other keys from NamedKeys.
		/// </summary>
		private static ControllerElementIdentifier[] BuildKeys()
		{
			List<ControllerElementIdentifier> keys = new List<ControllerElementIdentifier>();
			for (int i = 0; i < 26; i++)
			{
				Add(keys, 97 + i, ((char)('A' + i)).ToString());
			}
			for (int i = 0; i < 10; i++)
			{
				Add(keys, 48 + i, i.ToString());
				Add(keys, 256 + i, "Keypad " + i);
			}
			for (int i = 1; i <= 15; i++)
			{
				Add(keys, 281 + i, "F" + i);
			}
			for (int i = 0; i < NamedKeys.Length; i += 2)
			{
				Add(keys, (int)NamedKeys[i], (string)NamedKeys[i + 1]);
			}
			keys.Sort((a, b) => a.id.CompareTo(b.id));
			return keys.ToArray();
		}

		private static void Add(List<ControllerElementIdentifier> keys, int id, string name)
		{
			keys.Add(new ControllerElementIdentifier(id, name, name, string.Empty, ControllerElementType.Button));
		}
	}
}
