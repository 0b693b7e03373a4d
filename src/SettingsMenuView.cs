
/// <summary>
/// Runs the tabbed settings menu. For the main player, SwitchLeft and SwitchRight cycle tabs, Back
/// hides the open tabs and returns to the previous view, and ResetInput asks for confirmation
/// before reverting the controls tab. Input from any other player, and any other button, goes to
/// the base tabbed view. Showing the menu hides the player profile panel when a main menu
/// controller exists. Hiding it saves the main player's platform prefs, so every way out of the
/// menu persists them.
/// </summary>
public class SettingsMenuView : TabbedMenuView
{
    public UIInputMappingEntry inputTipResetToDefaults;

    public override void Show(bool fromHistory)
    {
        base.Show(fromHistory);

        if (BaseMenuController<MainMenuController>.Instance)
        {
            Singleton<UIPlayerProfile>.Instance.SetVisible(false);
        }
    }

    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);

        Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData.SavePrefs(true, null);
    }

    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        if (playerIndex == mainPlayerIndex)
        {
            switch (btn)
            {
                case MenuInputButton.SwitchLeft:
                    PreviousTab();
                    break;

                case MenuInputButton.SwitchRight:
                    NextTab();
                    break;

                case MenuInputButton.Back:
                    HideSettingsIfPossible();
                    break;
                case MenuInputButton.ResetInput:
                    // The hint object also acts as the gate: the video tabs deactivate it in their
                    // Show, so ResetInput does nothing while one of them is open.
                    if (inputTipResetToDefaults.gameObject.activeInHierarchy)
                    {
                        ResetToDefaultsCurrentTab();
                    }
                    break;                                                           

                default:
                    base.HandleButtonPress(playerIndex, btn);
                    break;
            }
        }
        else
        {
            base.HandleButtonPress(playerIndex, btn);
        }
    }

    private void ResetToDefaultsCurrentTab()
    {
        int openTabIndex = GetOpenTabIndex();

        // Only a controls tab gets the dialog; on any other tab the press is ignored.
        if (tabs[openTabIndex] is TabViewSettingsControls)
        {
            GameModeHandler.ActiveMenuController.ShowConfirmDialog(Localization.Get("REVERT_TO_DEFAULTS", true),
                dialog =>
                {
                    // The open tab is read again when the player confirms, not reused from the
                    // first read. It must be a TabViewSaveChanges for the cast to succeed.
                    int tabIndex = GetOpenTabIndex();
                    ((TabViewSaveChanges)tabs[tabIndex]).RevertToDefaults();
                    // PreviousView here closes the confirm dialog, the same as in the cancel
                    // branch.
                    GameModeHandler.ActiveMenuController.PreviousView();
                },
                dialog =>
                {
                    GameModeHandler.ActiveMenuController.PreviousView();
                },
                Localization.Get("OK", true),
                Localization.Get("CANCEL", true),
                true);
        }        
    }

    void HideSettingsIfPossible()
    {
        // The menu is left in one of two ways: through HideInternal, which is passed to each
        // visible tab's Hide as a callback, or below, once no tab still reports IsVisible after
        // this loop.
        for (int i = 0; i < tabs.Length; i++)
        {
            if (tabs[i].IsVisible)
            {
                tabs[i].Hide(HideInternal);
            }
        }

        bool anyStillVisible = false;

        for (int i = 0; i < tabs.Length; i++)
        {
            if (tabs[i].IsVisible)
            {
                anyStillVisible = true;
                break;
            }
        }

        if (!anyStillVisible)
        {
            GameModeHandler.ActiveMenuController.PreviousView();
        }
    }

    void HideInternal()
    {
        GameModeHandler.ActiveMenuController.PreviousView();
    }
}
