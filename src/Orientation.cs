/// <summary>
/// Move directions as bits, counter-clockwise from Forward; all bits set (~0) means any orientation.
/// </summary>
[System.Flags]
public enum Orientation
{
	Forward = 1 << 0,
	ForwardUp = 1 << 1,
	Up = 1 << 2,
	BackUp = 1 << 3,
	Back = 1 << 4,
	BackDown = 1 << 5,
	Down = 1 << 6,
	ForwardDown = 1 << 7
}
