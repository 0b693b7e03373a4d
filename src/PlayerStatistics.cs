public class PlayerStatistics
{
	public PlayerStats playerStats;

	public RewardsNumbers rewards;

	public bool failedToGetRewards;

	/// <summary>
	/// Number of kills chained within one second of each other for the local player.
	/// </summary>
	private int killStrike;

	private float lastKillConfirmAt = -1f;

	public PlayerStatistics()
	{
		rewards = new RewardsNumbers();
		playerStats = new PlayerStats();
	}

	public void IncrementKillCount(PlayerIndex playerIndex)
	{
		playerStats.IncrementKillCount();
		// Only locally controlled players track streaks and achievements.
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
		if (playerSetup.ControlledBy == CharacterControllerType.Player)
		{
			// The first kill, or one within 1 s of the previous, extends the streak; a later kill
			// starts a new streak at 1.
			if (GameplayController.Instance.GameplayTime - lastKillConfirmAt < 1f || lastKillConfirmAt < 0f)
			{
				killStrike++;
				AchievementsManager.UpdateKillStrikeAchievements(playerSetup.platformData, killStrike);
			}
			else
			{
				killStrike = 1;
			}
			lastKillConfirmAt = GameplayController.Instance.GameplayTime;
		}
	}
}
