// Stand-in for Rewired's InputAction, InputMapCategory and InputLayout: the action and map definitions of the input manager's data.
using System;

namespace Rewired
{
	[Serializable]
	public class InputAction
	{
		public int id;
		public string name;
		public InputActionType type;
		public int categoryId;
		public string descriptiveName;
		public string positiveDescriptiveName;
		public string negativeDescriptiveName;
	}

	/// <summary>
	/// A map category ("CharacterController", "MenuController", ...); maps are found by its name.
	/// </summary>
	[Serializable]
	public class InputMapCategory
	{
		public int id;
		public string name;
		public bool userAssignable = true;
	}

	/// <summary>
	/// A map layout of one controller type ("Player1" for keyboards, "Default" for joysticks, ...).
	/// </summary>
	[Serializable]
	public class InputLayout
	{
		public int id;
		public string name;
		public ControllerType controllerType;
	}

	/// <summary>
	/// A keyboard map a player holds from the moment the input manager starts (a player's default maps in Rewired).
	/// </summary>
	[Serializable]
	public class PlayerKeyboardMap
	{
		public int playerId;
		public string categoryName;
		public string layoutName;
	}
}
