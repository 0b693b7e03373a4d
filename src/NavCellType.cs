/// <summary>
/// Air (zero) is the empty cell a character can stand in.
/// </summary>
public enum NavCellType
{
	Air = 0,
	Ground,
	OneWay,
	TrueOneWay
}
