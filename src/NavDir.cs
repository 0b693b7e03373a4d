/// <summary>
/// Row index into Pathfinding.DIRECTION.
/// </summary>
public enum NavDir
{
	Down = 0,
	Right = 1,
	Up = 2,
	Left = 3
}
