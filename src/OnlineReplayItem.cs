using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One online match in a list (match history, live matches): date, mode, stage, length, the
/// fighters with their players' names, the winners, and for ranked matches the rating of the player
/// whose list it is. Clicking it opens the match.
/// </summary>
public class OnlineReplayItem : UISelectableWidget
{
	public UILabel labelDate;
	public UILabel labelGameMode;
	public UILabel labelMatchLength;
	public UITexture textureStage;
	public CharacterPortrait[] characterPortraits;
	public UILabel[] labelPlayerNames;
	public GameObject[] winnerMarks;
	public GameObject sidelined;
	public UILabel labelViewers;
	public UILabel labelElo;

	public string MatchId { get; private set; }
	public string Version { get; private set; }
	public string Level { get; private set; }
	public List<MatchReplayPlayer> Players { get; private set; }

	/// <summary>
	/// Fills the row. isSidelined marks a match still being played; viewers (shown when above zero)
	/// counts who watches it; showResult marks the winners; score is the rating of the player
	/// perspectivePlayerId after a ranked match.
	/// </summary>
	public void UpdateData(string matchId, MatchReplayData data, List<MatchReplayPlayer> players, bool isSidelined, int viewers, bool showResult, RankedMatchScore score, string perspectivePlayerId)
	{
		MatchId = matchId;
		Version = data != null ? data.version : null;
		Level = data != null ? data.level : null;
		Players = players ?? new List<MatchReplayPlayer>();

		if (data != null)
		{
			if (labelDate)
			{
				labelDate.text = MatchReplay.ReadDateTime(data.dateTime).ToString("MMM dd - H:mm");
			}
			if (labelGameMode && data.gameModeSettings != null)
			{
				string gameModeDesc = ((GameMode)data.gameModeSettings.gameMode).GetDescription();
				labelGameMode.text = Localization.Get(gameModeDesc.ToUpperUnderscored(), true);
			}
			if (labelMatchLength)
			{
				TimeSpan length = TimeSpan.FromSeconds((float)data.framesCount / EntryPoint.PRELOADED_CONFIG.fps);
				labelMatchLength.text = length.Minutes + ":" + length.Seconds.ToString("00");
			}
			if (textureStage)
			{
				for (int i = 0, n = EntryPoint.GLOBAL_CONFIG.store.levels.Length; i < n; i++)
				{
					if (EntryPoint.GLOBAL_CONFIG.store.levels[i].level == data.level)
					{
						textureStage.mainTexture = EntryPoint.GLOBAL_CONFIG.store.levels[i].levelSelectLargeThumb;
						break;
					}
				}
			}
		}

		int bestScore = int.MinValue;
		for (int i = 0; i < Players.Count; i++)
		{
			if (Players[i].stats != null)
			{
				bestScore = Mathf.Max(bestScore, Players[i].stats.gameScore);
			}
		}

		for (int i = 0; i < characterPortraits.Length; i++)
		{
			bool used = i < Players.Count;
			characterPortraits[i].transform.parent.gameObject.SetActive(used);
			if (used)
			{
				characterPortraits[i].characterId = Players[i].characterId;
				characterPortraits[i].colorIndex = Players[i].colorIndex;
				characterPortraits[i].Refresh();
			}
			if (winnerMarks != null && i < winnerMarks.Length)
			{
				winnerMarks[i].SetActive(used && showResult && !isSidelined && Players[i].stats != null && Players[i].stats.gameScore == bestScore);
			}
		}

		if (sidelined)
		{
			sidelined.SetActive(isSidelined);
		}
		if (labelViewers)
		{
			labelViewers.gameObject.SetActive(viewers > 0);
			labelViewers.text = viewers.ToString();
		}
		if (labelElo)
		{
			labelElo.gameObject.SetActive(score != null);
			if (score != null)
			{
				labelElo.text = score.finalElo + " (" + (score.bonusElo >= 0 ? "+" : string.Empty) + score.bonusElo + ")";
			}
		}

		RefreshPlayerNames();
	}

	/// <summary>
	/// Shows the players' names as they are now (names load after the row is filled).
	/// </summary>
	public void RefreshPlayerNames()
	{
		if (labelPlayerNames == null || Players == null)
		{
			return;
		}

		for (int i = 0; i < labelPlayerNames.Length; i++)
		{
			bool used = i < Players.Count;
			labelPlayerNames[i].gameObject.SetActive(used);
			if (used)
			{
				labelPlayerNames[i].text = Players[i].playerName;
			}
		}
	}
}
