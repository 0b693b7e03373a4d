/*
 * Menu screen offering free-for-all, team and, when a debug flag allows, party game modes. Show
 * attaches the button click handlers and Hide removes them. Each handler reads the game mode
 * settings from the menu selections, adjusts them and writes them back through
 * SetGameModeSettings. It then raises OnGameModeSelected so the listener can move on.
 */
using System;
using UnityEngine;

public class GameModeSelectMenuView : MainMenuBaseView 
{
	public UIGrid buttonsGrid;

	public UISelectableWidget btnFFA;
	public UISelectableWidget btnTeams;
	public UISelectableWidget btnPartyModes;

	/// <summary>
	/// The caller sets this before Show to hide the party modes button even when the debug flag
	/// would show it.
	/// </summary>
	[NonSerialized]
	public bool forceNoPartyModes;

	[NonSerialized]
	public System.Action OnGameModeSelected;

	public override void Show (bool fromHistory)
	{
        this.gameObject.SetActive(true);
        base.Show(fromHistory);

        this.btnFFA.OnButtonClick += BtnFFA_OnButtonClick;
        this.btnTeams.OnButtonClick += BtnTeams_OnButtonClick;

        bool showPartyModes = GameplayController.DEBUG.showPartyModes;
        // The party handler is attached only when its button is shown, yet Hide removes it in
        // every case.
        if (showPartyModes && !forceNoPartyModes)
        {
            this.btnPartyModes.gameObject.SetActive(true);
            this.btnPartyModes.OnButtonClick += BtnPartyModes_OnButtonClick;
        }
        else
        {
            this.btnPartyModes.gameObject.SetActive(false);
        }

		// The grid is repositioned only on a fresh visit, so returning from history keeps the
		// existing layout.
		if(!fromHistory)
		{
			this.buttonsGrid.repositionNow = true;
		}
	}

	public override bool IsVisible ()
	{
		return this.gameObject.activeSelf;
	}

	public override void Hide (bool isInHistory)
	{
		base.Hide(isInHistory);

		this.btnFFA.OnButtonClick -= BtnFFA_OnButtonClick;
		this.btnTeams.OnButtonClick -= BtnTeams_OnButtonClick;
		this.btnPartyModes.OnButtonClick -= BtnPartyModes_OnButtonClick;
	}

	void BtnFFA_OnButtonClick (UISelectableWidget arg1, int arg2)
	{
		SyncedGameModeSettings settings = Singleton<MenuSelections>.Instance.GameModeSettings;

		// FFA is the first game mode that's checked
		if(settings.gameMode != GameModeSettings.GAME_MODE_FFA && settings.gameMode != GameModeSettings.GAME_MODE_FFA_BLAST && settings.gameMode != GameModeSettings.GAME_MODE_SOULCRYSTAL)
		{
			// Any mode outside the FFA, FFA blast and soul crystal group is reset to plain FFA
			// with 3 stocks and 420 seconds (7 × 60). A mode already in that group keeps its own
			// stock count and time.
			settings.gameMode = GameModeSettings.GAME_MODE_FFA;
			settings.stockCount = 3;
			settings.gameTimeSeconds = 7 * 60;
		}
		settings.teams = false;
		Singleton<MenuSelections>.Instance.SetGameModeSettings(settings);

		EventHandlerExtensions.InvokeSafe(this.OnGameModeSelected);
	}

	void BtnTeams_OnButtonClick (UISelectableWidget arg1, int arg2)
	{
        SyncedGameModeSettings settings = Singleton<MenuSelections>.Instance.GameModeSettings;

		// FFA is the first game mode that's checked
		if(settings.gameMode != GameModeSettings.GAME_MODE_FFA && settings.gameMode != GameModeSettings.GAME_MODE_FFA_BLAST && settings.gameMode != GameModeSettings.GAME_MODE_SOULCRYSTAL)
		{
			settings.gameMode = GameModeSettings.GAME_MODE_FFA;
			settings.stockCount = 3;
			settings.gameTimeSeconds = 7 * 60;
		}
		settings.teams = true;
		// Team damage follows the competitive flag, so competitive team games turn it on and
		// casual ones turn it off; teammates always share stock.
		settings.teamDamage = settings.isCompetitive;
		settings.sharedStock = true;
		Singleton<MenuSelections>.Instance.SetGameModeSettings(settings);


		EventHandlerExtensions.InvokeSafe(this.OnGameModeSelected);
	}

	void BtnPartyModes_OnButtonClick (UISelectableWidget arg1, int arg2)
	{
        SyncedGameModeSettings settings = Singleton<MenuSelections>.Instance.GameModeSettings;

		// Not teams
		// Not competitive
		settings.gameMode = GameModeSettings.GAME_MODE_TANK_WAR;
		settings.teams = false;
		settings.isCompetitive = false;

		// Unlike the other two handlers, this one leaves stock count and game time as they were
		// and replaces any previous mode.
		Singleton<MenuSelections>.Instance.SetGameModeSettings(settings);

		EventHandlerExtensions.InvokeSafe(this.OnGameModeSelected);
	}
}
