/*
 * Fills one row of the replay list from a replay's metadata: version warning, game mode, date,
 * length, stage thumbnail and up to four character portraits. Accuracy, hits per minute and the
 * portraits are filled in only when the replay's version matches the running config version.
 * Otherwise placeholders are shown and the portrait slots are hidden. Match length is derived from
 * the frame count divided by the config fps.
 */
using System;
using UnityEngine;

/// <summary>
/// Manages a replay list item in the replay menu.
/// </summary>
public class ReplayListItem : MonoBehaviour 
{
	public UILabel labelDate;
	public UILabel labelMatchLength;
	public UILabel labelAccuracy;
	public UILabel labelHitsPerMinute;
	public UILabel labelGameMode;
	public UITexture textureStage;
	public CharacterPortrait[] characterPortraits;
	public UILabel[] characterWinPosition;
	public GameObject starred;
	public UISprite BG_3_Characters;
	public UISprite BG_2_Characters;
	public UILabel labelRecordedUsingObsoleteGameVersion;
	private Color colorCharacterThumbBackground = Color.black;

	public MatchReplay MatchReplay { get; private set; }
	
	public void Initialize(MatchReplay replay)
	{
		colorCharacterThumbBackground = BG_2_Characters.color;
		MatchReplay = replay;

		var meta = replay.MatchReplayMeta;

		// A version mismatch shows a localized warning that includes the replay's version.
		if (EntryPoint.PRELOADED_CONFIG.version != meta.version)
		{
			labelRecordedUsingObsoleteGameVersion.gameObject.SetActive(true);
			labelRecordedUsingObsoleteGameVersion.text =
				string.Format(Localization.Get("RECORDED_USING_OLDER_VERSION_X", true), meta.version);
		}
		else
		{
			labelRecordedUsingObsoleteGameVersion.gameObject.SetActive(false);
		}

		//read replay data
		TimeSpan dur = TimeSpan.FromSeconds((float)meta.framesCount / (float)EntryPoint.PRELOADED_CONFIG.fps);

		// Minutes are rounded up; for example, 3600 frames at 60 fps is exactly 1 minute, but 3601
		// frames gives 2.
		var minutes = Mathf.CeilToInt((float) dur.TotalMinutes);
		
		//show accuracy and hits per minute if possible with current game version
		if (EntryPoint.PRELOADED_CONFIG.version == meta.version)
		{
			// Accuracy is a fraction turned into a whole percent, such as 0.874 giving 87%; hits
			// per minute divides the total hits by the rounded-up minutes, such as 45 hits over 3
			// minutes giving 15, and gives 0 when minutes is 0.
			labelAccuracy.text = Mathf.RoundToInt(replay.GetMaxAccuracy() * 100) + "%";

			//hits per minutes
			int stockPerMinutes = minutes > 0 ? Mathf.RoundToInt( (float)replay.GetTotalHitCount() / (float)minutes) : 0;
			labelHitsPerMinute.text = stockPerMinutes.ToString();
		}
		else
		{
			labelAccuracy.text = "???";
			labelHitsPerMinute.text = "???";
		}

		//GameMode
		string gameModeDesc = ((GameMode)meta.gameModeSettings.gameMode).GetDescription();
		labelGameMode.text = Localization.Get(gameModeDesc.ToUpperUnderscored(), true);

		//Time and Date
		DateTime dt = MatchReplay.ReadDateTime(meta.dateTime);
		// The length label uses the TimeSpan minute and second components, so a match of an hour
		// or more loses its hours in the display.
		labelDate.text = dt.ToString ("MMM dd - H:mm");
		//Match Length
		labelMatchLength.text = dur.Minutes + ":" + dur.Seconds.ToString("00");

		//Stage
		int gameScore = replay.GetMaxGameScore();
		// Linear scan for the stage; if no level matches, the texture keeps whatever it showed
		// before.
		for (int i = 0, i_len = EntryPoint.GLOBAL_CONFIG.store.levels.Length; i < i_len; i++)
		{
			var data = EntryPoint.GLOBAL_CONFIG.store.levels[i];
			if (data.level == meta.level)
			{
				textureStage.mainTexture = data.levelSelectLargeThumb;
				break;
			}
		}

		//characters
		int activeCharCount = 4;
		// Walks all four slots; an empty slot hides its portrait parent and lowers the active
		// count from 4.
		if (EntryPoint.PRELOADED_CONFIG.version == meta.version)
		{
			for (int i = 0; i < 4; i++)
			{
				var player = replay.GetPlayerInfo(i);
				if (player == null)
				{
					characterPortraits[i].transform.parent.gameObject.SetActive(false);
					activeCharCount--;
				}
				else
				{
					characterPortraits[i].transform.parent.gameObject.SetActive(true);
					characterPortraits[i].characterId = player.characterId;
					characterPortraits[i].colorIndex = player.colorIndex;
					//finishing posion indicator
					if (meta.gameFinished && player.stats.gameScore == gameScore)
					{
						// The marker shows for every finished player whose score equals the top
						// score, so a tie marks more than one.
						characterWinPosition[i].gameObject.SetActive(true);
					}
					else
					{
						characterWinPosition[i].gameObject.SetActive(false);
					}
					characterPortraits[i].Refresh();
				}
			}


			// The background is picked by count: 3 or 2 players each have one, and 4, 1 or 0
			// players show neither.
			if (activeCharCount == 3)
			{
				BG_3_Characters.gameObject.SetActive(true);
				BG_2_Characters.gameObject.SetActive(false);
			}
			else if (activeCharCount == 2)
			{
				BG_3_Characters.gameObject.SetActive(false);
				BG_2_Characters.gameObject.SetActive(true);
			}
			else
			{
				BG_3_Characters.gameObject.SetActive(false);
				BG_2_Characters.gameObject.SetActive(false);
			}
		}
		else
		{
			//show default icons if data is unavailable
			for (int i = 0; i < 4; i++)
			{
				// For other versions all four portrait slots are hidden and the backgrounds are
				// left as they were.
				characterPortraits[i].transform.parent.gameObject.SetActive(false);
			}
		}
	}
}
