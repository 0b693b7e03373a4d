/*
 * Lets the player edit the game-mode settings held by MenuSelections, using option buttons and a
 * time slider. Show attaches every handler and shows the spectator and input-lag rows only while a
 * multiplayer session is started. It then sets up the party-mode buttons and round counter, fills
 * the option lists and selects the stored game mode. OnGameModeChanged loads the remaining
 * controls for the chosen mode. Each handler writes its value straight back to MenuSelections, or
 * to GameSettings.CurrentSettings for party modes and rounds. Hide detaches the handlers, turns
 * teams and competitive off for party games, and calls SaveGameModeSettings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameModeSettingsMenuView : BaseMenuView

{
    public UIGrid normalGameModeSettingsGrid;
    public UIOptionsButton uiStocks;
    public UISelectableSlider uiGameTime;
    public UIOptionsButton uiTeams;
    public UIOptionsButton uiTeamDamage;
    public UIOptionsButton uiSharedStock;
    public UIOptionsButton uiCompetitiveMode;
    public UIGrid mainGrid;
    public UIOptionsButton uiGameMode;
    public UIOptionsButton uiSpectators;
    public UIOptionsButton uiInputLag;
    public GameObject tipInputLag;

    [Header("Party modes")]
    public List<UIPartyModeButton> uiPartyModes;

    public UILabel partyModeDescription1;
    public UILabel partyModeDescription2;
    // objects that will be activated when a party mode description is visible
    public GameObject partyModeDescriptionParent;

    public UIGrid partyModesGrid;
    public UIOptionsButton uiGameCounter;

    /// <summary>
    /// These are the labels of the stock selector. An option index becomes a stock count by parsing
    /// its entry, so index 0 gives 2 and index 3 gives 5.
    /// </summary>
    private string[] stocks = new string[] { "2", "3", "4", "5" };

    public override bool IsVisible()
    {
        return gameObject.activeInHierarchy;
    }

    public override void Show(bool fromHistory)
    {
        base.Show(fromHistory);
        gameObject.SetActive(true);

        // Each subscription here is removed again in Hide, so Show and Hide must alternate to keep
        // one handler per event.
        uiGameMode.OnOptionChanged += OnGameModeChanged;
        uiStocks.OnOptionChanged += OnStocksChanged;
        uiGameTime.OnValueChanged += OnTimelimitChanged;
        uiTeams.OnOptionChanged += OnTeamsChanged;
        uiTeamDamage.OnOptionChanged += OnTeamDamageChange;
        uiSharedStock.OnOptionChanged += OnSharedStockChange;
        uiCompetitiveMode.OnOptionChanged += OnCompetitiveModeChanged;

        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            uiSpectators.transform.parent.gameObject.SetActive(true);
            uiSpectators.OnOptionChanged += UiSpectators_OnOptionChanged;
            // The stored flag becomes option index 0 for off and 1 for on.
            uiSpectators.SetCurrentOption(Convert.ToInt32(Singleton<MenuSelections>.Instance.spectatorsEnabled), true);

            uiInputLag.transform.parent.gameObject.SetActive(true);
            tipInputLag.SetActive(true);
            uiInputLag.OnOptionChanged += UiInputLag_OnOptionChanged;
            // Input lag is stored two above the option index, the reverse of
            // UiInputLag_OnOptionChanged. For example, inputLag 4 selects index 2, and values
            // outside the list clamp to its first or last entry.
            int idx = Mathf.Clamp(Singleton<MenuSelections>.Instance.inputLag - 2, 0, uiInputLag.options.Count - 1);
            uiInputLag.SetCurrentOption(idx, false);
        }
        else
        {
            uiSpectators.transform.parent.gameObject.SetActive(false);
            uiInputLag.transform.parent.gameObject.SetActive(false);
            tipInputLag.SetActive(false);
        }

        SyncedGameModeSettings gameModeSettings = Singleton<MenuSelections>.Instance.GameModeSettings;
        // Each party button's widget events are hooked here and released again through CleanUp in
        // Hide.
        foreach (var party in uiPartyModes)
        {
            party.Initialize();
            party.OnButtonPressed += I_OnButtonPress;
            party.OnSelectionChanged += I_OnSelectionChanged;
        }
        // The description stays hidden until a party button reports that it is selected.
        partyModeDescriptionParent.SetActive(false);

        uiGameCounter.OnOptionChanged += UiGameCounter_OnOptionChanged;


        // Rounds are stored one above the index, matching UiGameCounter_OnOptionChanged, so 3
        // rounds selects index 2.
        uiGameCounter.SetCurrentOption(GameSettings.CurrentSettings.GameModeSettings.partyModesRounds - 1, false);

        // The game-mode list is filled here before the stored mode is looked up by name in it.
        PopulateValues();
        // Selecting by name works because PopulateValues builds the options from the GameMode
        // names with ToString.
        uiGameMode.SetCurrentOption(uiGameMode.GetOptionIndex(((GameMode)gameModeSettings.gameMode).ToString()), false);
    }

    /// <summary>
    /// While a party button is selected, its mode's description is shown, using description keys 0
    /// and 2 from GameModeHandler. The panel is hidden again when the selection leaves.
    /// </summary>
    void I_OnSelectionChanged(PartyGameMode arg1, bool arg2)
    {
        if (arg2)
        {
            mainGrid.Reposition();
            partyModeDescriptionParent.SetActive(true);
            partyModeDescription1.text = Localization.Get(GameModeHandler.GetPartyGameModeDescription(arg1, 0));
            partyModeDescription2.text = Localization.Get(GameModeHandler.GetPartyGameModeDescription(arg1, 2));
        }
        else
        {
            partyModeDescriptionParent.SetActive(false);
        }
    }

    /// <summary>
    /// Flips one party-mode flag in the stored bit mask and updates the button to match. If the
    /// mask already equals the pressed flag, nothing changes, so the last enabled mode cannot be
    /// switched off. For example, mask A|B with B pressed gives A, but mask A with A pressed stays
    /// A.
    /// </summary>
    void I_OnButtonPress(UIPartyModeButton button, PartyGameMode pm)
    {
        PartyGameMode enabledModes = (PartyGameMode)GameSettings.CurrentSettings.GameModeSettings.partyModes;
        if (enabledModes != pm)
        {
            if ((enabledModes & pm) != 0)
            {
                button.Toggle(false);
                enabledModes &= ~pm;
            }
            else
            {
                button.Toggle(true);
                enabledModes |= pm;
            }
            GameSettings.CurrentSettings.GameModeSettings.partyModes = (int)enabledModes;
        }
    }

    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);

        uiGameMode.OnOptionChanged -= OnGameModeChanged;
        uiStocks.OnOptionChanged -= OnStocksChanged;
        uiGameTime.OnValueChanged -= OnTimelimitChanged;
        uiTeams.OnOptionChanged -= OnTeamsChanged;
        uiTeamDamage.OnOptionChanged -= OnTeamDamageChange;
        uiSharedStock.OnOptionChanged -= OnSharedStockChange;
        uiCompetitiveMode.OnOptionChanged -= OnCompetitiveModeChanged;
        uiSpectators.OnOptionChanged -= UiSpectators_OnOptionChanged;
        uiInputLag.OnOptionChanged -= UiInputLag_OnOptionChanged;
        gameObject.SetActive(false);

        foreach (var party in uiPartyModes)
        {
            party.OnButtonPressed -= I_OnButtonPress;
            party.OnSelectionChanged -= I_OnSelectionChanged;
            party.CleanUp();
        }

        uiGameCounter.OnOptionChanged -= UiGameCounter_OnOptionChanged;

        // Party games are forced to no teams and not competitive before saving, whatever the
        // normal-mode controls held.
        if (Singleton<MenuSelections>.Instance.GameMode == GameMode.Party)
        {
            Singleton<MenuSelections>.Instance.Teams = false;
            Singleton<MenuSelections>.Instance.IsCompetitive = false;
        }

        Singleton<MenuSelections>.Instance.SaveGameModeSettings();
    }

    /// <summary>
    /// Shows either the party controls (round counter and party grid) or the normal settings grid,
    /// never both. It then marks all three grids to lay out again.
    /// </summary>
    void TogglePartyModeSettings(bool activate)
    {
        uiGameCounter.transform.parent.gameObject.SetActive(activate);
        partyModesGrid.gameObject.SetActive(activate);
        normalGameModeSettingsGrid.gameObject.SetActive(!activate);

        mainGrid.repositionNow = true;
        partyModesGrid.repositionNow = true;
        normalGameModeSettingsGrid.repositionNow = true;
    }

    protected void PopulateValues()
    {
        List<string> gameModeList = new List<string>();
        gameModeList.Add(GameMode.Stock.ToString());
        gameModeList.Add(GameMode.Timed.ToString());
        gameModeList.Add(GameMode.TimedStock.ToString());

        // Party is offered only when the debug flag is set and no multiplayer session is started.
        if (GameplayController.DEBUG.showPartyModes && !Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
        {
            gameModeList.Add(GameMode.Party.ToString());
        }

        uiGameMode.SetOptions(gameModeList);
        uiStocks.SetOptions(stocks);
    }

    void OnTeamsChanged(int idx, string arg2)
    {
        // Index 0 means off and 1 means on. Team damage and shared stock can only be edited while
        // teams are on.
        bool parsedValue = Convert.ToBoolean(idx);
        Singleton<MenuSelections>.Instance.Teams = parsedValue;
        uiTeamDamage.SetEnabled(parsedValue);
        uiSharedStock.SetEnabled(parsedValue);
    }

    void OnTeamDamageChange(int idx, string arg2)
    {
        Singleton<MenuSelections>.Instance.TeamDamage = Convert.ToBoolean(idx);
    }

    void OnSharedStockChange(int idx, string arg2)
    {
        Singleton<MenuSelections>.Instance.SharedStocks = Convert.ToBoolean(idx);
    }

    void OnCompetitiveModeChanged(int idx, string name)
    {
        Singleton<MenuSelections>.Instance.IsCompetitive = Convert.ToBoolean(idx);
    }

    void OnTimelimitChanged(float obj)
    {
        // The slider value is in minutes; it is rounded and stored in seconds as a short, so 2.6
        // becomes 3 and then 180.
        Singleton<MenuSelections>.Instance.GameTimeSeconds = (short)(Mathf.RoundToInt(obj) * 60);
    }

    void OnStocksChanged(int idx, string arg2)
    {
        // The stock count is the parsed label at the chosen index, not the index itself.
        Singleton<MenuSelections>.Instance.StockCount = byte.Parse(stocks[idx]);
    }

    void OnGameModeChanged(int idx, string name)
    {
        SyncedGameModeSettings gameModeSettings = Singleton<MenuSelections>.Instance.GameModeSettings;

        // The option text is parsed back into a GameMode, so it must match an enum name exactly or
        // Enum.Parse throws.
        GameMode gameMode = (GameMode)Enum.Parse(typeof(GameMode), name);
        Singleton<MenuSelections>.Instance.GameMode = gameMode;

        switch (gameMode)
        {
            case GameMode.Stock:
            case GameMode.Timed:
            case GameMode.TimedStock:
                TogglePartyModeSettings(false);

                // Stocks can be edited for Stock and TimedStock, and the time for Timed and
                // TimedStock.
                uiStocks.SetEnabled(gameMode == GameMode.Stock || gameMode == GameMode.TimedStock);
                uiGameTime.SetEnabled(gameMode == GameMode.Timed || gameMode == GameMode.TimedStock);

                uiTeams.SetCurrentOption(gameModeSettings.teams ? 1 : 0, true);
                bool teamsOptionEnabled = true;
                // In a started multiplayer session, teams can only be changed in a private lobby.
                if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted &&
                    Singleton<NORDEVEXMultiplayer>.Instance.GameType != MultiplayerGameType.PrivateLobby)
                {
                    teamsOptionEnabled = false;
                }
                uiTeams.SetEnabled(teamsOptionEnabled);
                uiTeamDamage.SetEnabled(gameModeSettings.teams, true);
                uiTeamDamage.SetCurrentOption(gameModeSettings.teamDamage ? 1 : 0, true);
                uiSharedStock.SetEnabled(gameModeSettings.teams, true);
                uiSharedStock.SetCurrentOption(gameModeSettings.sharedStock ? 1 : 0, true);
                // Selects the option whose label equals the stored stock count. If none matches,
                // the stock option is left unchanged.
                for (int i = 0; i < stocks.Length; i++)
                {
                    if (int.Parse(stocks[i]) == gameModeSettings.stockCount)
                    {
                        uiStocks.SetCurrentOption(i, true);
                        break;
                    }
                }
                // Seconds become whole minutes by integer division, so 150 seconds shows as 2.
                uiGameTime.SetValue(gameModeSettings.gameTimeSeconds / 60);
                uiCompetitiveMode.SetCurrentOption(gameModeSettings.isCompetitive ? 1 : 0, true);
                break;
            case GameMode.Party:
                // Each party button is switched on or off to match its flag in the stored mask.
                PartyGameMode enabledModes = (PartyGameMode)GameSettings.CurrentSettings.GameModeSettings.partyModes;

                TogglePartyModeSettings(true);
                foreach (var party in uiPartyModes)
                {
                    party.Toggle((enabledModes & party.gameMode) != 0);
                }

                break;
            // Practice and any other mode only update the stored mode.
            case GameMode.Practice:
            default:
                break;
        }
    }

    void UiSpectators_OnOptionChanged(int idx, string name)
    {
        Singleton<MenuSelections>.Instance.spectatorsEnabled = Convert.ToBoolean(idx);
    }

    void UiInputLag_OnOptionChanged(int idx, string name)
    {
        Singleton<MenuSelections>.Instance.inputLag = idx + 2;
    }

    /// <summary>
    /// Sets or clears the given party flags in the stored mask and leaves the other bits as they
    /// are.
    /// </summary>
    void SetGameModeState(PartyGameMode gameMode, bool turnOn)
    {
        PartyGameMode mode = (PartyGameMode)GameSettings.CurrentSettings.GameModeSettings.partyModes;
        if (turnOn)
        {
            mode |= gameMode;
        }
        else
        {
            mode &= ~gameMode;
        }
        GameSettings.CurrentSettings.GameModeSettings.partyModes = (int)mode;
    }

    void UiGameCounter_OnOptionChanged(int idx, string name)
    {
        // The round count is the option index plus one, kept between 1 and 10.
        GameSettings.CurrentSettings.GameModeSettings.partyModesRounds = (byte)Mathf.Clamp(idx + 1, 1, 10);
    }
}
