/*
 * Base class for tabs that list online replays. It caches gamer tags by player id for as long as
 * the tab is shown, and Hide clears that cache. LoadReplayCharacterNames fills in names right away
 * from the cache or shows a loading text. It then asks the console interface for the missing ids
 * in one async call and refreshes every grid row's names when the call returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OnlineReplaySection : TabView
{
	private List<string> gamerTagsToLoad = new List<string>();
	private Dictionary<string, string> gamerTagCache;
	private Dictionary<string, string> originalNames;

	protected override void InitSettings()
	{
		// The collections are created here, so InitSettings must run before Hide or
		// LoadReplayCharacterNames.
		gamerTagCache = new Dictionary<string, string>();
		gamerTagsToLoad = new List<string>();
		originalNames = new Dictionary<string, string>();
		base.InitSettings();
	}

	public override void Hide(System.Action onHideDelayed)
	{
		base.Hide(onHideDelayed);
		
		gamerTagCache.Clear();
	}

	protected void LoadReplayCharacterNames(List<List<MatchReplayPlayer>> replayPlayers, Transform gridTransform)
	{
		gamerTagsToLoad.Clear();
		originalNames.Clear();

		// show cached name or a loading text for unknown
		foreach (List<MatchReplayPlayer> players in replayPlayers)
		{
			for (int j = 0; j < players.Count; j++)
			{
				MatchReplayPlayer player = players[j];
				if (gamerTagCache.ContainsKey(player.playerId))
				{
					player.SetName(gamerTagCache[player.playerId], false);
					players[j].playerNameLoaded = true;
				}
				else
				{
					// Each unknown id is queued only once, even if it appears in several matches.
					// The first non-empty name seen for it is kept in originalNames.
					if (!gamerTagsToLoad.Contains(player.playerId))
					{
						if (!string.IsNullOrEmpty(player.playerName) && !originalNames.ContainsKey(player.playerId))
						{
							originalNames.Add(player.playerId, player.playerName);
						}
						gamerTagsToLoad.Add(player.playerId);
					}
					player.SetName(Localization.Get("LOADING"), false);
				}
			}
		}

		// load unavailable names
		if (gamerTagsToLoad.Count > 0)
		{
			// All unknown ids go out in one batch request on behalf of the main player's local
			// platform user.
			Singleton<ConsoleHelper>.Instance.ConsoleInterface.LoadGamerTagAsync(Singleton<MenuSelections>.Instance.MainPlayerSetup.LocalPlatformUId, gamerTagsToLoad.ToArray(), delegate(Dictionary<string, string> gamerTagDictionary)
			{
				if (gamerTagDictionary != null)
				{
					foreach (List<MatchReplayPlayer> players2 in replayPlayers)
					{
						for (int i = 0; i < players2.Count; i++)
						{
							if (gamerTagDictionary.ContainsKey(players2[i].playerId))
							{
								// Returned tags overwrite older cache entries, and every
								// occurrence of that id across all matches gets the name.
								if (!gamerTagCache.ContainsKey(players2[i].playerId))
								{
									gamerTagCache.Add(players2[i].playerId, gamerTagDictionary[players2[i].playerId]);
								}
								else
								{
									gamerTagCache[players2[i].playerId] = gamerTagDictionary[players2[i].playerId];
								}
								players2[i].SetName(gamerTagDictionary[players2[i].playerId], false);
								players2[i].playerNameLoaded = true;
							}
						}
					}
				}
				// Rows are refreshed even when the result is null, so they redraw from whatever
				// the players now hold.
				RefreshGridItemNames(gridTransform);
			});
		}
	}

	private static void RefreshGridItemNames(Transform gridTransform)
	{
		for (int i = 0, n = gridTransform.childCount; i < n; i++)
		{
			OnlineReplayItem item = gridTransform.GetChild(i).GetComponent<OnlineReplayItem>();
			if (item)
			{
				item.RefreshPlayerNames();
			}
		}
	}
}
