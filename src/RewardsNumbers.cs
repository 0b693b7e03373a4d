/*
 * Stores bonus experience and coin amounts for a player's result, split by source: performance,
 * placement, first win and CPU. Each field is serialized under a short JSON key.
 */
using Newtonsoft.Json;

public class RewardsNumbers
{
	[JsonProperty(PropertyName = "xpPerf")]
	public int bonusXPperformance;

	[JsonProperty(PropertyName = "xpPlace")]
	public int bonusXPplacement;

	[JsonProperty(PropertyName = "coinsPerf")]
	public int bonusCoinsPerformance;

	[JsonProperty(PropertyName = "coinsPlace")]
	public int bonusCoinsPlacement;

	[JsonProperty(PropertyName = "coins1stWin")]
	public int bonusCoins1stWin;

	[JsonProperty(PropertyName = "coinsCpu")]
	public int bonusCoinsCPU;

	public RewardsNumbers()
	{
	}
}
