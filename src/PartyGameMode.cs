/// <summary>
/// Bit mask of party modes (the setting's default 65535 enables all); sent as ushort.
/// </summary>
[System.Flags]
public enum PartyGameMode
{
	NONE = 0,
	GoldenBelt = 1 << 0,
	CoinCollect = 1 << 1,
	DetonationZone = 1 << 2,
	Plague = 1 << 3,
	SecretMove = 1 << 4,
	SuddenDeath = 1 << 5,
	SmashTarget = 1 << 6
}
