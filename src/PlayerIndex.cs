/// <summary>
/// Player slot; the value is the slot index (casts from and to int).
/// </summary>
public enum PlayerIndex
{
	Player1 = 0,
	Player2 = 1,
	Player3 = 2,
	Player4 = 3
}
