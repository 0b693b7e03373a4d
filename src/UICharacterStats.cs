using UnityEngine;

/// <summary>
/// A character's online record: matches started and won, and the win rate, from ranked matches
/// (ranked true), friendly matches (false) or both (null). Without a character, the totals of the
/// chosen matches are shown.
/// </summary>
public class UICharacterStats : MonoBehaviour
{
	public CharacterPortrait characterPortrait;
	public UILabel labelCharacterName;
	public UILabel labelMatches;
	public UILabel labelWins;
	public UILabel labelWinRate;

	public void UpdateData(OnlineStats stats, HeroInfo hero, bool? ranked)
	{
		int matches = 0;
		int wins = 0;
		if (stats != null)
		{
			if (ranked != false)
			{
				AddStats(stats.Ranked, hero, ref matches, ref wins);
			}
			if (ranked != true)
			{
				AddStats(stats.Friendly, hero, ref matches, ref wins);
			}
		}

		if (characterPortrait)
		{
			characterPortrait.gameObject.SetActive(hero != null);
			if (hero != null)
			{
				characterPortrait.characterId = hero.CharacterId;
				characterPortrait.colorIndex = 0;
				characterPortrait.Refresh();
			}
		}
		if (labelCharacterName)
		{
			labelCharacterName.text = hero != null ? Localization.Get(hero.displayName) : string.Empty;
		}

		labelMatches.text = matches.ToString();
		labelWins.text = wins.ToString();
		labelWinRate.text = (matches > 0 ? Mathf.RoundToInt(100f * wins / matches) : 0) + "%";
	}

	static void AddStats(OnlinePlayerStatsCategory category, HeroInfo hero, ref int matches, ref int wins)
	{
		if (category == null)
		{
			return;
		}

		if (hero == null)
		{
			matches += category.startedMatches;
			wins += category.wins;
			return;
		}

		OnlinePlayerCharacterStats characterStats;
		if (category.characters != null && category.characters.TryGetValue(hero.CharacterId, out characterStats) && characterStats != null)
		{
			matches += characterStats.startedMatches;
			wins += characterStats.wins;
		}
	}
}
