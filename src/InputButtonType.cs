/// <summary>
/// Named input actions, 24 in all, numbered from Confirm at 0.
/// </summary>
public enum InputButtonType
{
	Confirm,
	Back,
	Toggle,
	SwitchLeft,
	SwitchRight,
	Attack,
	Special,
	Dash,
	EnterRage,
	Move,
	Jump,
	Pause,
	Toggle2,
	Start,
	MoveL,
	MoveU,
	MoveD,
	MoveR,
	Dpad_Down,
	Dpad_Up,
	Dpad_Right,
	Dpad_Left,
	ResetInput,
	EnterRageSimple
};
