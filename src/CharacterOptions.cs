/*
 * Builds and drives one player's column of character options on a character select screen: the
 * color, gear, CPU difficulty, team and controller preset sliders. OnShow must run before the
 * component is enabled, because OnEnable fills the sliders from the stored PlayerSetup and
 * subscribes to slider, setup and team events, and OnDisable removes those subscriptions. Each
 * slider holds CharacterOptionValue entries whose itemIndex maps a visible position back to a real
 * color, gear or preset id, and the change handlers write the chosen id into the PlayerSetup. The
 * row that has focus is kept in index, and the up and down arrows are shown or hidden depending on
 * whether active rows lie beyond it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterOptions : MonoBehaviour
{
    public Animation topArrow;
    public Animation bottomArrow;
    public GameObject uiTipLB;
    public GameObject uiTipRB;
    /// <summary>
    /// Template for color entries; prefabOptionItem below is the template for gear entries.
    /// </summary>
    public CharacterOptionValue prefabOption;
    public CharacterOptionValue prefabOptionItem;
    public UICharacterOption colorSlider;
    public UICharacterOption gearSlider;
    public UICharacterOption cpuDifficulty;
    public UICharacterOption teamSlide;
    public UICharacterOption controllerPresets;
    /// <summary>
    /// These are the focusable rows in top-to-bottom order. The arrow logic scans this list above
    /// and below the focused position, so the order must match the layout.
    /// </summary>
    public List<UISelectableWidget> options;
    public UIGrid itemsGrid;
    public UIInputMappingEntry pressToConfirm;

    private PlayerSetup pSetup;
    private PlayerIndex playerIndex;
    /// <summary>
    /// Starts at 100, so the first SetSelected call with a real row, such as 0, takes the newIndex
    /// &lt; index branch. That branch treats the move as going upward.
    /// </summary>
    private int index = 100;
    /// <summary>
    /// Holds the single pending delayed arrow deactivation, so a newer one can stop it first.
    /// </summary>
    private Coroutine disableArrowDelayedCR;

    /// <summary>
    /// Only stores the setup and slot; OnEnable dereferences pSetup, so this has to come first.
    /// </summary>
    public void OnShow(PlayerSetup playerSetup, PlayerIndex playerindex)
    {
        pSetup = playerSetup;
        playerIndex = playerindex;
    }

    /// <summary>
    /// Rebuilds the color, gear and preset entries, then applies slider visibility for this setup.
    /// </summary>
    void PopulateOptions(PlayerSetup pSetup)
    {
        PopulateColors(pSetup);
        PopulateGears(pSetup);
        PopulateControllerPresets(pSetup);
        ToggleOptions(pSetup);
    }
    /// <summary>
    /// Runs only when the player has at least one joystick, and looks only at the first one. If
    /// that joystick has a custom map for the menu layout or for "CharacterController", and the
    /// slider holds fewer than three entries, one clone of the first entry is appended. With no
    /// custom map, the third entry is removed, but only when exactly three exist.
    /// </summary>
    void PopulateControllerPresets(PlayerSetup pSetup)
    {
        if (pSetup.RewiredPlayer.controllers.joystickCount > 0)
        {
            Rewired.Joystick j = pSetup.RewiredPlayer.controllers.Joysticks[0];
            if (JoystickMapper.Instance.HasCustomJoystickMap(pSetup.Prefs, j, JoystickMapper.GetMenuControlLayout())
                || JoystickMapper.Instance.HasCustomJoystickMap(pSetup.Prefs, j, "CharacterController"))
            {
                if (controllerPresets.elements.Count < 3)
                {
                    CharacterOptionValue addedController = Instantiate(controllerPresets.elements[0], controllerPresets.elementsParent);
                    if (addedController.itemLabel)
                    {
                        addedController.itemLabel.text = "C";
                    }
                    controllerPresets.elements.Add(addedController);
                    // Repositions the grid so the added clone is laid out with the existing
                    // entries.
                    UIGrid g = controllerPresets.elementsParent.GetComponent<UIGrid>();
                    g.Reposition();
                }
            }
            else
            {
                if (controllerPresets.elements.Count == 3)
                {
                    CharacterOptionValue custom = controllerPresets.elements[2];
                    // The entry leaves the list before its object is destroyed, so no list item
                    // points at a destroyed object.
                    controllerPresets.elements.RemoveAt(2);
                    Destroy(custom.gameObject);
                }
            }
        }
    }
    /// <summary>
    /// Rebuilds the gear slider from scratch. This happens only for a non-random, player-controlled
    /// setup. For each unlocked store gear, every gearSetup whose character matches the setup adds
    /// an entry whose itemIndex is the gear's storeID. The first match also inserts a no-gear entry
    /// with itemIndex -1 at position 0. If nothing matches, the slider is hidden.
    /// </summary>
    void PopulateGears(PlayerSetup pSetup)
    {
        ClearGears();
        bool anyAdded = false;
        if (!pSetup.RandomCharacter && pSetup.ControlledBy == CharacterControllerType.Player)
        {
            for (int i = 0; i < EntryPoint.GLOBAL_CONFIG.store.gears.Length; i++)
            {
                StoreGear gear = EntryPoint.GLOBAL_CONFIG.store.gears[i];
                if (StoreManager.Instance.IsItemUnlocked(pSetup.PlayerProgress, gear.storeID))
                {
                    for (int j = 0; j < gear.gearSetup.Length; j++)
                    {
                        // Compares the enum's name with the setup's string character id.
                        if (gear.gearSetup[j].character.ToString() == pSetup.CharacterId)
                        {
                            if (!anyAdded)
                            {
                                AddGearWithIndex(-1, null);
                                anyAdded = true;
                            }
                            AddGearWithIndex(gear.storeID, gear);
                        }
                    }
                }
            }
        }

        UIGrid g = gearSlider.elementsParent.GetComponent<UIGrid>();
        g.Reposition();
        // Only shown when at least one gear, and therefore the no-gear entry, was added.
        gearSlider.gameObject.SetActive(anyAdded);
    }

    void ToggleOptions(PlayerSetup pSetup)
    {   
        // The preset slider only matters with a joystick, and the color slider is hidden for a
        // random character.
        controllerPresets.gameObject.SetActive(pSetup.RewiredPlayer.controllers.joystickCount > 0);
        colorSlider.gameObject.SetActive(!pSetup.PlayerData.randomCharacter);
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so each entry is deactivated first to
    /// hide it at once. Entries already destroyed test false and are skipped.
    /// </summary>
    void ClearColors()
    {
        for (int i = 0, iMax = colorSlider.elements.Count; i < iMax; i++)
        {
            CharacterOptionValue element = colorSlider.elements[i];
            if (element)
            {
                element.gameObject.SetActive(false);
                Destroy(element.gameObject);
            }
        }
        // Emptied after the loop, because the loop bound iMax was read from this list.
        colorSlider.elements.Clear();
    }

    void ClearGears()
    {
        for (int i = 0, iMax = gearSlider.elements.Count; i < iMax; i++)
        {
            CharacterOptionValue element = gearSlider.elements[i];
            if (element)
            {
                element.gameObject.SetActive(false);
                Destroy(element.gameObject);
            }
        }
        gearSlider.elements.Clear();
    }

    /// <summary>
    /// Creates one color entry for the variation at index. Index 0 gets an empty localization key,
    /// while any other index uses that variation's display name. The icon is set only when the
    /// prefab carries a UITexture.
    /// </summary>
    void AddColorWithIndex(int index, HeroInfo heroInfo)
    {
        CharacterOptionValue option = Instantiate(prefabOption, colorSlider.elementsParent);
        option.itemIndex = index;
        if (index > 0)
        {
            option.itemLocalizationKey = heroInfo.GetColorVariation(index).displayName;
        }
        else
        {
            option.itemLocalizationKey = string.Empty;
        }
        if (option.itemTexture)
        {
            option.itemTexture.mainTexture = heroInfo.GetColorVariation(index).storeIcon;
        }
        colorSlider.elements.Add(option);
    }

    /// <summary>
    /// A null storeGear creates the no-gear entry, which uses the configured no-gear texture and an
    /// empty key. Both the icon and the key are set only when the prefab has a UITexture.
    /// </summary>
    void AddGearWithIndex(int index, StoreGear storeGear)
    {
        CharacterOptionValue option = Instantiate(prefabOptionItem, gearSlider.elementsParent);
        option.itemIndex = index;
        if (option.itemTexture)
        {
            if (storeGear != null)
            {
                option.itemTexture.mainTexture = storeGear.storeIcon;
                option.itemLocalizationKey = storeGear.displayName;
            }
            else
            {
                option.itemTexture.mainTexture = EntryPoint.GLOBAL_CONFIG.uiOptions.characterSelect_NoGearTexture;
                option.itemLocalizationKey = string.Empty;
            }
        }

        gearSlider.elements.Add(option);
    }

    /// <summary>
    /// Counts the eight player slots, 0 to 7, that are playing, are not random, and use this
    /// character. This player is included when it matches.
    /// </summary>
    int PlayersWithSameCharacterSelected(CharacterID charID)
    {
        int playerCount = 0;
        for (int index = 0; index < 8; index++)
        {
            PlayerSetup pSetup = MenuSelections.Instance.GetPlayerSetup(index);
            if (!pSetup.RandomCharacter && pSetup.IsPlaying && pSetup.CharacterId == charID.ToString())
            {
                ++playerCount;
            }
        }
        return playerCount;
    }

    /// <summary>
    /// Tells whether any entry already on the color slider carries this variation index.
    /// </summary>
    bool ExistingColorsPickedContainsIndex(int colorIndex)
    {
        foreach(CharacterOptionValue cv in colorSlider.elements)
        {
            if(cv.itemIndex == colorIndex)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the lowest variation index that is not yet on the slider and is neither a
    /// placeholder nor hidden in the store, or -1 when none is left. For example, if variations 0
    /// and 1 are on the slider and 2 is a placeholder, it returns 3.
    /// </summary>
    int GetFirstLockedColorNotExclusive(HeroInfo hero)
    {
        for (int i = 0, iMax = hero.colorVariations.Length; i < iMax; ++i)
        {
            if (!ExistingColorsPickedContainsIndex(i))
            {
                CharacterColorInfo color = hero.colorVariations[i];
                if (!color.placeholder && !color.HiddenInStore)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// First adds every color the player may use. Then it pads the slider until it has one entry
    /// per player sharing this hero. Last, it resets the slider and restores the saved color.
    /// </summary>
    private void PopulateColors(PlayerSetup pSetup)
    {
        ClearColors();
        // The cleared list is replaced with a fresh one before entries are added.
        colorSlider.elements = new List<CharacterOptionValue>();
        int colorCount = pSetup.Hero.colorVariations.Length;
        for (int index = 0; index < colorCount; ++index)
        {
            CharacterColorInfo color = pSetup.Hero.colorVariations[index];
            if (StoreManager.Instance.IsItemUsable(pSetup.PlayerProgress, color))
            {
                AddColorWithIndex(index, pSetup.Hero);
            }
        }
        // any other instant fake unlockables
        int inGroupCount = PlayersWithSameCharacterSelected(pSetup.Hero.characterID);
        // Example: one usable color and three players on the same hero gives i = 1 and 2, which
        // adds two more unused eligible colors. When none is left (-1), that step adds nothing,
        // but the loop still ends.
        for (int i = colorSlider.elements.Count; i < inGroupCount; i++)
        {
            int lockedColorIndex = GetFirstLockedColorNotExclusive(pSetup.Hero);
            if (lockedColorIndex != -1)
            {
                AddColorWithIndex(lockedColorIndex, pSetup.Hero);
            }
        }

        UIGrid g = colorSlider.elementsParent.GetComponent<UIGrid>();
        g.Reposition();

        colorSlider.ResetOption();
        // Runs after ResetOption, so a saved color that is still offered overrides the reset
        // position.
        SetInitialPlayerColor();
    }

    /// <summary>
    /// Fills the sliders, then subscribes to events, then starts the delayed setup coroutines.
    /// SetOptionValues waits one frame and the selection coroutine waits two.
    /// </summary>
    void OnEnable()
    {
        pressToConfirm.gameObject.SetActive(true);
        PopulateOptions(pSetup);

        colorSlider.OnOptionChanged += OnColorChanged;
        gearSlider.OnOptionChanged += OnGearChanged;
        cpuDifficulty.OnOptionChanged += OnCPUDifficultyChanged;
        teamSlide.OnOptionChanged += OnTeamChanged;
        controllerPresets.OnOptionChanged += OnPresetChanged;
        pSetup.OnCharacterIdChanged += PSetup_OnCharacterIdChanged;
        pSetup.OnControlledByChanged += OnControlledByChanged;
        MenuSelections.Instance.OnTeamsChanged += OnTeamsOnChanged;
        for (int i=0; i< options.Count; i++)
        {
            options[i].OnSelectionChanged += CharacterOptions_OnSelectionChanged;
        }
        StartCoroutine(SetOptionValues());
        StartCoroutine(SetFirstSelectedDelayedCR());
        UpdatePressToConfirmFont();
        // These handlers are called once directly, because the subscribed events only report later
        // changes and the current team mode and controller type still need to be applied.
        OnTeamsOnChanged(MenuSelections.Instance.GameModeSettings);
        OnControlledByChanged(pSetup.ControlledBy, pSetup.ControlledBy);
        colorSlider.gameObject.SetActive(!pSetup.PlayerData.randomCharacter);
        
        itemsGrid.Reposition();

    }

    /// <summary>
    /// Undoes the subscriptions made in OnEnable, so disabled columns no longer react to slider or
    /// setup events.
    /// </summary>
    void OnDisable()
    {
        //End if any coroutines still animating numbers.
        colorSlider.ForceFinishScrolling();
        gearSlider.ForceFinishScrolling();
        cpuDifficulty.ForceFinishScrolling();
        teamSlide.ForceFinishScrolling();
        controllerPresets.ForceFinishScrolling();

        colorSlider.OnOptionChanged -= OnColorChanged;
        gearSlider.OnOptionChanged -= OnGearChanged;
        cpuDifficulty.OnOptionChanged -= OnCPUDifficultyChanged;
        teamSlide.OnOptionChanged -= OnTeamChanged;
        controllerPresets.OnOptionChanged -= OnPresetChanged;
        pSetup.OnCharacterIdChanged -= PSetup_OnCharacterIdChanged;
        pSetup.OnControlledByChanged -= OnControlledByChanged;
        MenuSelections.Instance.OnTeamsChanged -= OnTeamsOnChanged;
        for (int i = 0; i < options.Count; i++)
        {
            options[i].OnSelectionChanged -= CharacterOptions_OnSelectionChanged;
        }
        //Reset selections so that it appears to go back to disabled pregame screen
        if (BaseMenuController<MainMenuController>.Instance)
        {
            BaseMenuView curView = BaseMenuController<MainMenuController>.Instance.GetActiveView();
            if (curView)
            {
                // Uses the first row's selectionGroup as this column's group, so options must not
                // be empty here.
                UISelectableWidget selection = curView.GetSelectedObject((int)playerIndex, options[0].selectionGroup);
                if (selection)
                {
                    curView.RemoveSelection((int)playerIndex, selection, true);
                    selection.RemoveAllSelections();
                }
                curView.SetActiveSelectionGroup((int)playerIndex, 0);
            }
            
        }
    }

    /// <summary>
    /// Uses this player's last active controller for a human player, otherwise the main player's.
    /// No controller gives the keyboard font. A keyboard uses the primary keyboard font when this
    /// player has a keyboard map for the menu layout and "Player1", and the secondary font when it
    /// has none. Any other device uses its own controller font.
    /// </summary>
    void UpdatePressToConfirmFont()
    {
        Rewired.Controller c = null;
        if (pSetup.ControlledBy == CharacterControllerType.Player )
        {
            c = pSetup.RewiredPlayer.controllers.GetLastActiveController();
        }
        else
        {
            c = MenuSelections.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex).RewiredPlayer.controllers.GetLastActiveController();
        }
        if (c == null)
        {
            pressToConfirm.UpdateButtonInput(ControllerFonts.Keyboard);
        }
        else if (c.type == Rewired.ControllerType.Keyboard)
        {
            var map = pSetup.RewiredPlayer.controllers.maps.GetMap<Rewired.KeyboardMap>(c.id, JoystickMapper.GetMenuControlLayout(), "Player1");
            if (map != null)
            {
                pressToConfirm.UpdateButtonInput(ControllerFonts.Keyboard);
            }
            else
            {
                pressToConfirm.UpdateButtonInput(ControllerFonts.KeyboardSecondary);
            }
        }
        else
        {
            pressToConfirm.UpdateButtonInput(PlayerSetup.GetControllerFont(c));
        }
    }

    IEnumerator SetFirstSelectedDelayedCR()
    {
        //need to wait a few frame for the main view to finish initializing.
        yield return null;
        yield return null;
        // Passing true runs SetFirstSelected and turns on the slider arrows.
        SetSelected(true);
    }
    /// <summary>
    /// Gives focus to the first active row and registers it, with its selection group, on the main
    /// view. When exactly one row is active, both arrows are hidden because focus cannot move.
    /// Example: with index at 100 and row 0 active, SetSelected(0, false) runs the upward branch
    /// and sets index to 0.
    /// </summary>
    void SetFirstSelected()
    {
        bool setFirst = false;
        int enabledCount = 0;
        for (int i = 0; i < options.Count; i++)
        {
            if (options[i].gameObject.activeSelf)
            {
                enabledCount++;
                if (!setFirst)
                {
                    setFirst = true;
                    SetSelected(i, false);
                    index = i;
                    BaseMenuView mainView = MainMenuController.Instance.GetActiveView();
                    mainView.SetSelectedObject((int)playerIndex, options[i], true);
                    mainView.SetActiveSelectionGroup((int)playerIndex, options[i].selectionGroup);
                }
            }
        }
        if(enabledCount == 1)
        {
            AnimationHelper.ResetAnimation(bottomArrow);
            bottomArrow.gameObject.SetActive(false);
            AnimationHelper.ResetAnimation(topArrow);
            topArrow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Deselection hides the confirm prompt and all arrows, while selection re-runs focus on the
    /// first active row.
    /// </summary>
    internal void SetSelected(bool selected)
    {
        pressToConfirm.gameObject.SetActive(selected);
        if (!selected)
        {
            topArrow.gameObject.SetActive(false);
            bottomArrow.gameObject.SetActive(false);
            colorSlider.ToggleArrows(false);
            cpuDifficulty.ToggleArrows(false);
            teamSlide.ToggleArrows(false);
            controllerPresets.ToggleArrows(false);
        }
        else
        {
            SetFirstSelected();
            colorSlider.ToggleArrows(true);
            cpuDifficulty.ToggleArrows(true);
            teamSlide.ToggleArrows(true);
            controllerPresets.ToggleArrows(true);
        }
    }

    /// <summary>
    /// After one frame, moves each slider to the value saved in the setup. The gear is found by the
    /// position whose itemIndex equals GearId. CPU difficulty is set only for AI, and the team only
    /// in team modes.
    /// </summary>
    IEnumerator SetOptionValues()
    {
        yield return null;
        for (int i = 0; i < gearSlider.elements.Count; i++)
        {
            if (gearSlider.elements[i].itemIndex == pSetup.GearId)
            {
                // OnGearChanged takes a slider position, not a gear id, so the found position is
                // passed.
                OnGearChanged(i, i);
                break;
            }
        }

        if (pSetup.ControlledBy == CharacterControllerType.AI)
        {
            OnCPUDifficultyChanged(pSetup.CpuDifficulty, pSetup.CpuDifficulty);
        }

        SetInitialControlScheme();
        if (MenuSelections.Instance.Teams)
        {
            OnTeamChanged(pSetup.TeamIndex, pSetup.TeamIndex);
        }
    }

    void SetInitialControlScheme()
    {
        if (pSetup.RewiredPlayer.controllers.joystickCount > 0)
        {
            Rewired.Joystick j = pSetup.RewiredPlayer.controllers.Joysticks[0];
            // The stored preset enum value for the first joystick is used directly as the slider
            // position.
            controllerPresets.SetOption((int)pSetup.GameSettings.ControlSettings.GetControllerPreset(j));
        }
    }

    void SetInitialTeam(int teamId)
    {
        teamSlide.SetOption(teamId);
    }

    /// <summary>
    /// Only selection events move focus; deselection events are ignored.
    /// </summary>
    private void CharacterOptions_OnSelectionChanged(UISelectableWidget newItem, OnPlayerSelectArgs selectArgs)
    {
        if (selectArgs.selected)
        {
            int i = options.IndexOf(newItem);
            SetSelected(i, true);
        }
    }

    /// <summary>
    /// Moving down (newIndex &gt; index), the top arrow is shown if the old row had no active row
    /// above it. The bottom arrow is hidden if no active row lies below the new one. Example: with
    /// rows 0 to 3 active, moving from 0 to 1 shows the top arrow, keeps the bottom arrow, and
    /// replays the bottom arrow's animation. Moving up mirrors this.
    /// </summary>
    void SetSelected(int newIndex, bool animateDisable)
    {
        if (newIndex > index)
        {
            bool top = true;
            // With index 0 there is nothing above, so the scan is skipped and top stays true.
            if (index > 0)
            {
                for (int i = index - 1; i >=0; i--)
                {
                    if (options[i].gameObject.activeInHierarchy)
                    {
                        top = false;
                    }
                }
            }

            if (top)
            {
                AnimationHelper.ResetAnimation(topArrow);
                topArrow.gameObject.SetActive(true);
            }
            
            bool bottom = true;
            if (newIndex < options.Count - 1) 
            {
                for (int i = newIndex + 1; i < options.Count; i++)
                {
                    if (options[i].gameObject.activeInHierarchy)
                    {
                        bottom = false;
                    }
                }
            }
            if (bottom)
            {
                // With animateDisable, the arrow is hidden through a delayed coroutine, and any
                // running one is stopped first. Otherwise it is reset and hidden at once.
                if (animateDisable)
                {
                    if (disableArrowDelayedCR != null)
                    {
                        StopCoroutine(disableArrowDelayedCR);
                        disableArrowDelayedCR = null;
                    }
                    disableArrowDelayedCR = StartCoroutine(AnimationHelper.DelayedDeactivateArrowCR(bottomArrow));
                }
                else
                {
                    AnimationHelper.ResetAnimation(bottomArrow);
                    bottomArrow.gameObject.SetActive(false);
                }
            }
            AnimationHelper.PlayAnimatorFromStart(bottomArrow);
        }
        else if (newIndex < index)
        {
            bool top = true;
            if (newIndex > 0)
            {
                for (int i = newIndex - 1; i >= 0; i--)
                {
                    if (options[i].gameObject.activeInHierarchy)
                    {
                        top = false;
                    }
                }
            }

            bool bottom = true;
            if (index < options.Count - 1)
            {
                for (int i = index + 1; i < options.Count; i++)
                {
                    if (options[i].gameObject.activeInHierarchy)
                    {
                        bottom = false;
                    }
                }
            }

            if (bottom)
            {
                AnimationHelper.ResetAnimation(bottomArrow);
                bottomArrow.gameObject.SetActive(true);
            }
                
            if (top)
            {
                if (animateDisable)
                {
                    if (disableArrowDelayedCR != null)
                    {
                        StopCoroutine(disableArrowDelayedCR);
                        disableArrowDelayedCR = null;
                    }
                    disableArrowDelayedCR = StartCoroutine(AnimationHelper.DelayedDeactivateArrowCR(topArrow));
                }
                else
                {
                    AnimationHelper.ResetAnimation(topArrow);
                    topArrow.gameObject.SetActive(false);
                }
            }
            AnimationHelper.PlayAnimatorFromStart(topArrow);
        }
        // Stored last, because both branches compare the new row against the previous one.
        index = newIndex;
        
    }

    /// <summary>
    /// The slider position is cast to the preset enum for the first joystick. When this player is
    /// the main menu player, the maps are also loaded into Rewired's system player. The preset is
    /// then recorded and saved with this player's platform data.
    /// </summary>
    private void OnPresetChanged(int newIndex, int oldIndex)
    {
        if (pSetup.RewiredPlayer.controllers.joystickCount > 0)
        {
            if (BaseMenuView.mainPlayerIndex == (int)playerIndex)
            {
                JoystickMapper.Instance.LoadControllerMaps(pSetup.Prefs, Rewired.ReInput.players.SystemPlayer, pSetup.RewiredPlayer.controllers.Joysticks[0], (ControlSettings.SettingsControllerPreset)newIndex);
            }
            JoystickMapper.Instance.LoadControllerMaps(pSetup.Prefs, pSetup.RewiredPlayer, pSetup.RewiredPlayer.controllers.Joysticks[0], (ControlSettings.SettingsControllerPreset)newIndex);
            pSetup.GameSettings.ControlSettings.SetControlPreset(pSetup.RewiredPlayer.controllers.Joysticks[0], (ControlSettings.SettingsControllerPreset)newIndex);
            pSetup.GameSettings.ControlSettings.Save(pSetup.platformData);
        }
        
    }

    private void OnTeamsOnChanged(SyncedGameModeSettings gameModeSettings)
    {
        if (teamSlide)
        {
            // Shows the team slider only in team modes, and repositions the grid because a row
            // appeared or disappeared.
            teamSlide.gameObject.SetActive(gameModeSettings.teams);
        }
        if(itemsGrid)
            itemsGrid.Reposition();
    }

    private void OnControlledByChanged(CharacterControllerType oldControlledBy, CharacterControllerType newControlledBy)
    {
        if (cpuDifficulty)
        {
            // The difficulty slider is visible only for AI-controlled players.
            cpuDifficulty.gameObject.SetActive(newControlledBy == CharacterControllerType.AI);
        }
    }

    /// <summary>
    /// A new character changes which gears and colors apply, so both sliders are rebuilt.
    /// Visibility is set before PopulateColors, because SetInitialPlayerColor only acts when the
    /// slider is active in the hierarchy.
    /// </summary>
    private void PSetup_OnCharacterIdChanged(string arg1, string arg2)
    {
        PopulateGears(pSetup);
        if (itemsGrid)
            itemsGrid.Reposition();
        if (colorSlider)
        {
            colorSlider.gameObject.SetActive(!pSetup.PlayerData.randomCharacter);
            PopulateColors(pSetup);
        }
    }

    private void OnTeamChanged(int newIndex, int oldIndex)
    {
        // The chosen team is validated, stored, and written back to the slider, so a rejected
        // choice snaps to the validated team.
        pSetup.TeamIndex = PlayerSetup.ValidateTeamIndex((int)playerIndex, newIndex);
        teamSlide.SetOption(pSetup.TeamIndex);

        // In a started multiplayer session, the server broadcasts the whole lobby state and a
        // client sends its own.
        if (NORDEVEXMultiplayer.Instance.IsStarted)
        {
            if (NORDEVEXMultiplayer.Instance.IsServer)
            {
                NORDEVEXMultiplayer.Instance.BroadcastLobbyState();
            }
            else
			{
                NORDEVEXMultiplayer.Instance.SendClientLobbyState();
            }
        }
    }

    private void OnCPUDifficultyChanged(int newIndex, int oldIndex)
    {
        // Stored both on the player setup and in the shared gameplay settings. The shared settings
        // are saved with the main player's platform data.
        pSetup.CpuDifficulty = newIndex;
        cpuDifficulty.SetOption(newIndex);
        GameSettings.CurrentSettings.GameplaySettings.cpuDifficulty = newIndex;
        GameSettings.CurrentSettings.GameplaySettings.Save(MenuSelections.Instance.MainPlayerSetup.platformData);
    }

    /// <summary>
    /// Finds the slider position whose itemIndex equals the saved ColorIndex. If none matches, the
    /// slider keeps the position set by ResetOption.
    /// </summary>
    private void SetInitialPlayerColor()
    {
        if (colorSlider.gameObject.activeInHierarchy)
        {
            int newIndex = -1;
            for (int i = 0; i < colorSlider.elements.Count; ++i)
            {
                if (colorSlider.elements[i].itemIndex == pSetup.ColorIndex)
                {
                    newIndex = i;
                    break;
                }
            }
            if (newIndex > -1)
            {
                colorSlider.SetOption(newIndex);
            }
        }
    }

    private void OnGearChanged(int newIndex, int oldIndex)
    {
        gearSlider.SetOption(newIndex);
        // Converts the position to its storeID; the no-gear entry yields -1.
        int gearId = gearSlider.elements[newIndex].itemIndex;
        pSetup.GearId = gearId;
    }

    private void OnColorChanged(int newIndex, int oldIndex)
    {
        int colorId = colorSlider.elements[newIndex].itemIndex; //Color Id is the actual PlayerColor, but the list could be a list of just fake/generated color options to make other same-characters distinct

        // The step between positions is passed along, for example 2 - 1 = 1 when scrolling from
        // position 1 to 2. Also passed is whether an online session is running or the mode is
        // Practice.
        int validatedColorId = PlayerSetup.ValidateColorIndex((int)playerIndex, colorId, newIndex- oldIndex, 
            NORDEVEXMultiplayer.Instance.IsStarted || (MenuSelections.Instance.GameMode == GameMode.Practice), true, false);

        // The validated color id is mapped back to a slider position. If that color is not
        // offered, the slider returns to oldIndex and ColorIndex is left as it was.
        int validatedIndex = -1;
        for (int i = 0; i < colorSlider.elements.Count; i++)
        {
            if (colorSlider.elements[i].itemIndex == validatedColorId)
            {
                validatedIndex = i;
                break;
            }
        }
        if (validatedIndex > -1)
        {
            pSetup.ColorIndex = validatedColorId;
            colorSlider.SetOption(validatedIndex);
        }
        else
		{
            colorSlider.SetOption(oldIndex);
        }
    }

}
