/// <summary>
/// Menu actions, named as the Rewired menu actions (Enum.Parse of the action name). Values start past
/// InputButton's last one, as both share RewiredInputReference.engineRelatedButton.
/// </summary>
public enum MenuInputButton
{
	Confirm = 32,
	Back,
	Toggle,
	Toggle2,
	SwitchLeft,
	SwitchRight,
	Start,
	Cancel,
	Up,
	Down,
	Left,
	Right,
	UpAlt,
	DownAlt,
	LeftAlt,
	RightAlt,
	Dpad_Up,
	Dpad_Down,
	Dpad_Left,
	Dpad_Right,
	ResetInput,
	Generic
}
