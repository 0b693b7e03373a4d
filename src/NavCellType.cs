/// <summary>
/// Air (zero) is the empty cell a character can stand in. The grids are baked with Air, Ground,
/// OneWay and TrueOneWay only; Normal and Blocked, the names the agent and the coin spawns test,
/// are that same empty cell.
/// </summary>
public enum NavCellType
{
	Air = 0,
	Ground,
	OneWay,
	TrueOneWay,
	Normal = Air,
	Blocked = Air
}
