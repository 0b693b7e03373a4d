/*
 * Shows the player's own online stats page: overall stats with a favourite character, a rank panel
 * and store unlock progress. Show decides between the stats panel and a waiting-for-connection
 * panel. If the service is offline and no stats are cached, it subscribes to the availability
 * event and asks OnlineHelper to go online. UpdateNetworkConnection then fills the panel once the
 * service comes up. Hide removes both handlers, so Show must run before Refresh, which reads the
 * parent view that Show assigns.
 */
using System;
using BeldeTec.Core;
using Steamworks;
using UnityEngine;

public class CharacterStatsSection : TabView
{
	public UICharacterStats characterStats;
	public UIPlayerRankProfile playerRankProfile;
	public UIStoreItemUnlockProgress uiStoreItemUnlockProgress;
	public UISelectableWidget buttonViewSteamProfile;
	public GameObject holder;

	public GameObject waitingForOnlineConnection;
	public UILabel labelViewProfile;
	private StatsMenuView _parentView;

	public override void Refresh()
	{
		// Only live availability is checked here. Show also accepts cached stats, so this call can
		// bring back the waiting panel for a player whose stats were cached.
		UpdateNetworkConnectionState(BeldeTecApi.IsAvailable);
		_parentView.uiInputSelect.labelInputName.text = Localization.Get("SELECT");
		_parentView.uiInputX.gameObject.SetActive(false);
		_parentView.uiInputY.gameObject.SetActive(false);
		_parentView.uiInputSelect.gameObject.SetActive(true);
		_parentView.uiInputTips.Reposition();

		labelViewProfile.text = Localization.Get("VIEW_STEAM_PROFILE");
	}

	private void UpdateNetworkConnectionState(bool connectionStatus)
	{
		if (!connectionStatus)
		{
			holder.SetActive(false);
			waitingForOnlineConnection.SetActive(true);
		}
		else
		{
			holder.SetActive(true);
			waitingForOnlineConnection.SetActive(false);
		}
	}

	public override void Show()
	{
		// The parent is assumed to be a StatsMenuView; the cast throws for any other parent.
		// Refresh needs this field, so it must be set before Refresh runs.
		_parentView = (StatsMenuView)parentMenuView;
		base.Show();

		if (!BeldeTecApi.IsAvailable && !Singleton<OnlineHelper>.Instance.PlayerStatsCached)
		{
			waitingForOnlineConnection.SetActive(true);
			holder.SetActive(false);
#pragma warning disable 0618
			// The handler stays subscribed until Hide removes it, so it can fire later while the
			// tab is open.
			BeldeTecApi.OnBeldeTecAvailable += UpdateNetworkConnection;
#pragma warning restore 0618
			Singleton<OnlineHelper>.Instance.OnUserTriesToGetOnline();
		}
		else
		{
			holder.SetActive(true);
			waitingForOnlineConnection.SetActive(false);
			buttonViewSteamProfile.OnButtonClick += ButtonViewSteamProfile_OnButtonClick;

			LoadStats();
			uiStoreItemUnlockProgress.Refresh();
		}
	}

	public override void Hide(Action onHideDelayed)
	{
		// Removing a handler that was never added is a no-op for C# events, so Hide is harmless on
		// either branch of Show.
		buttonViewSteamProfile.OnButtonClick -= ButtonViewSteamProfile_OnButtonClick;
		BeldeTecApi.OnBeldeTecAvailable -= UpdateNetworkConnection;
		waitingForOnlineConnection.gameObject.SetActive(false);
		base.Hide(onHideDelayed);
	}

	private void UpdateNetworkConnection(bool oldAvail, bool newAvail)
	{
		// Reacts only to a transition to available, and only while no stats are cached. In the
		// cached case Show has already loaded everything.
		if (!Singleton<OnlineHelper>.Instance.PlayerStatsCached && newAvail)
		{
			UpdateNetworkConnectionState(true);

			buttonViewSteamProfile.OnButtonClick += ButtonViewSteamProfile_OnButtonClick;

			// Whatever is set here, LoadStats below sets the rank panel's visibility again from
			// the ranked match count.
			if (Singleton<OnlineHelper>.Instance != null && !GameplayController.DEBUG.hideOnlineFeatures)
				playerRankProfile.gameObject.SetActive(true);
			else
				playerRankProfile.gameObject.SetActive(false);

			LoadStats();
			uiStoreItemUnlockProgress.Refresh();
		}
	}

	/// <summary>
	/// Picks the favourite hero as the store character with the most started matches, adding
	/// friendly and ranked counts. For example, A with 3 friendly and 2 ranked gives 5, which beats
	/// B with 4. Ties keep the earlier character in store order because the test is strict. If
	/// every character has 0 matches, or stats are null, favHero stays null and is still passed on.
	/// </summary>
	private void LoadStats()
	{
		HeroInfo favHero = null;

		OnlineStats stats = Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats;

		if (stats != null)
		{
			int maxMatches = 0;
			for (int i = 0, n = StoreManager.STORE.characters.Length; i < n; i++)
			{
				HeroInfo character = StoreManager.STORE.characters[i];
				if (character != null)
				{
					int characterMatches = 0;
					OnlinePlayerCharacterStats charStats = null;
					// The same charStats variable is reused. Each TryGetValue overwrites it, so
					// each mode adds only its own count.
					if (stats.Friendly != null && stats.Friendly.characters != null && stats.Friendly.characters.TryGetValue(character.CharacterId, out charStats))
						characterMatches += charStats.startedMatches;
					if (stats.Ranked != null && stats.Ranked.characters != null && stats.Ranked.characters.TryGetValue(character.CharacterId, out charStats))
						characterMatches += charStats.startedMatches;

					if (characterMatches > maxMatches)
					{
						maxMatches = characterMatches;
						favHero = character;
					}
				}
			}
		}

		characterStats.UpdateData(stats, favHero, false);


		// The rank panel shows only after at least one started ranked match, using the ranked elo.
		if (stats != null && stats.Ranked != null && stats.Ranked.startedMatches > 0)
		{
			playerRankProfile.gameObject.SetActive(true);
			playerRankProfile.UpdateUI(stats.Ranked.elo);
		}
		else
		{
			playerRankProfile.gameObject.SetActive(false);
		}
	}

	private void ButtonViewSteamProfile_OnButtonClick(UISelectableWidget sel, int playerIndex)
	{
		labelViewProfile.text = Localization.Get("VIEW_STEAM_PROFILE");
		// Builds the platform user id from the main player's online id and opens the overlay on
		// that user.
		CSteamID csteamID = new CSteamID(Singleton<MenuSelections>.Instance.MainPlayerSetup.OnlinePlayerID);
		SteamFriends.ActivateGameOverlayToUser("steamid", csteamID);
	}
}
