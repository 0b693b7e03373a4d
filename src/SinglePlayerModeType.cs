/// <summary>
/// Single-flag values; the saved setup and progress are masks of them.
/// </summary>
[System.Flags]
public enum SinglePlayerModeType
{
	SuddenDeath = 1 << 0,
	OverPowered = 1 << 1
}
