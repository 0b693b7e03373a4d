using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The saved run as the menus show it, the choice of stage, and the end of a run.
/// </summary>
public partial class SinglePlayerManager
{
	public CharacterID GetCurrentHero()
	{
		return ProgressionData.SinglePlayerCharacterID;
	}

	public int GetCurrentScore()
	{
		return ProgressionData.SinglePlayerScore;
	}

	/// <summary>
	/// Modes completed on the current difficulty level.
	/// </summary>
	public int GetCurrentDifficulityProgress()
	{
		return CountModes((SinglePlayerModeType)ProgressionData.SinglePlayerCurrentLevelProgress);
	}

	/// <summary>
	/// Modes to play on the current difficulty level.
	/// </summary>
	public int GetTotalStagesOnLeve()
	{
		return CountModes((SinglePlayerModeType)ProgressionData.SinglePlayerCurrentLevelSetup);
	}

	private int CountModes(SinglePlayerModeType modes)
	{
		int count = 0;
		for (int i = 0; i < _allgameGameModes.Length; i++)
		{
			if ((modes & _allgameGameModes[i]) != 0)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// A random stage among those in the build, or "" when there is none.
	/// </summary>
	public string GetNextLevelString()
	{
		List<string> levels = new List<string>();
		StageInfo[] stages = EntryPoint.GLOBAL_CONFIG.store.levels;
		for (int i = 0; i < stages.Length; i++)
		{
			if (!stages[i].placeholder && stages[i].includedInBuild)
			{
				levels.Add(stages[i].level);
			}
		}
		if (levels.Count == 0)
		{
			return string.Empty;
		}
		return levels[Random.Range(0, levels.Count)];
	}

	/// <summary>
	/// Every difficulty level is done: the saved run ends, so the menu offers a new one.
	/// </summary>
	private void SinglePlayerCompleted()
	{
		LOG("Single player completed with score " + _currentScore);
		ProgressionData.SinglePlayerCharacterID = CharacterID.RANDOM;
	}
}
