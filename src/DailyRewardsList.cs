/*
 * Builds the static list of daily rewards as coin amounts that rise by 50, interleaved with taunt
 * and visual pinatas.
 */
using System.Collections.Generic;

public class DailyRewardsList
{
	public static List<RewardItem> dailyRewards;

	public static void Init(int currentDayProgress)
	{
		// Each call replaces the list, so calling it again rebuilds rather than appends.
		dailyRewards = new List<RewardItem>();
		// Nine coin entries use num values 0 through 8, giving 200, 250 and so on up to 600. With
		// the six pinatas the list holds 15 entries in the order written.
		int num = 0;
		AddCoins(200 + num * 50);
		num++;
		AddCoins(200 + num * 50);
		num++;
		AddPinata(Pinata.PinataType2.Taunts);
		AddCoins(200 + num * 50);
		num++;
		AddPinata(Pinata.PinataType2.Taunts);
		AddCoins(200 + num * 50);
		num++;
		AddCoins(200 + num * 50);
		num++;
		AddPinata(Pinata.PinataType2.Visuals);
		AddCoins(200 + num * 50);
		num++;
		AddPinata(Pinata.PinataType2.Visuals);
		AddCoins(200 + num * 50);
		num++;
		AddPinata(Pinata.PinataType2.Visuals);
		AddCoins(200 + num * 50);
		num++;
		AddCoins(200 + num * 50);
		num++;
		AddPinata(Pinata.PinataType2.Visuals);
	}

	private static void AddCoins(int ammount)
	{
		RewardCoins rewardCoins = new RewardCoins(ammount);
		dailyRewards.Add(rewardCoins);
	}

	private static void AddGems(int ammount)
	{
		RewardGems rewardGems = new RewardGems(ammount);
		dailyRewards.Add(rewardGems);
	}

	private static void AddPinata(Pinata.PinataType2 pinataType)
	{
		RewardPinata rewardPinata = new RewardPinata(pinataType);
		dailyRewards.Add(rewardPinata);
	}
}
