/*
 * Drives the controls settings tab: a stick-up-jumps toggle, a vibration toggle, a controller
 * preset picker, and a device selector that switches between keyboard and joystick remapping
 * panels through Rewired. Show lists the keyboard plus one joystick per distinct controller
 * identifier and feeds that list to the device selector. When the selector is enabled, Show also
 * spawns one icon per controller font in a grid. Picking a device sets currentController, sets up
 * the matching remap buttons and cross-fades the icons. A preset change is copied into each player
 * setup holding that joystick and into the system player, then saved. Hide destroys the icons, so
 * each Show rebuilds them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;

public class TabViewSettingsControls : TabViewSaveChanges {

	public UILabel labelControllerName;


	public UIOptionsButton toggleStickUpJumps;
	public UIOptionsButton toggleControllerPreset;
	public UIOptionsButton toggleVibration;
	public UIOptionsButton toggleCustomizeInputDevice;

	public GameObject customizeKeyboardParent;
    public GameObject customizeJoystickParent;
	public UIInputMappings uiInputMappings;
    public GameObject customizeControllerPrefab;
    public UIGrid gridControllersIcons;

    public Texture2D iconControllerKeyboard;
    public Texture2D iconControllerXInput;
    public Texture2D iconControllerPS4;
    public Texture2D iconControllerGamecube;
    public Texture2D iconControllerSwitch;
    public Texture2D iconControllerSwithMiniL;
    public Texture2D iconControllerSwitchMiniR;
    public Texture2D iconControllerSwtichPro;
    public Texture2D iconControllerSwtichDual;


    private ControlSettings controlSettings;
	

	/// <summary>
	/// Filled once in InitUI, including buttons on inactive children, and reused for every device
	/// selection.
	/// </summary>
	private UICustomizeInputButton[] customizeKeyboardButtons;
	private UICustomizeInputButton[] customizeJoystickButtons;
    /// <summary>
    /// Holds one Animation per controller font, filled by SpawnButton. Because the keys are unique,
    /// two controllers with the same font share one icon. The objects are destroyed and the
    /// dictionary is emptied in Hide.
    /// </summary>
    private Dictionary<ControllerFonts, Animation> controllerIcons;
    /// <summary>
    /// The font whose icon is currently faded in; InitUI starts it at KeyboardSecondary, so the
    /// first ShowControllerIcon call fades nothing out unless that font has an icon.
    /// </summary>
    private ControllerFonts selectedController;

    public UIGrid mainGrid;
    public UIGrid gridCustomControllerMapping;
    public UIGrid gridControllerPreset;

    /// <summary>
    /// Set by the device selector. ToggleControllerPreset reads its id, so a device must have been
    /// picked before the preset is changed.
    /// </summary>
    private Controller currentController;


	protected override void InitUI() {
        selectedController = ControllerFonts.KeyboardSecondary;
        controllerIcons = new Dictionary<ControllerFonts, Animation>();
		controlSettings = GameSettings.CurrentSettings.ControlSettings;
		toggleStickUpJumps.OnOptionChanged += ToggleStickUpJumps;

		toggleControllerPreset.OnOptionChanged += ToggleControllerPreset;

		toggleCustomizeInputDevice.OnOptionChangedValue += OnCustomizeInputdeviceChange;
		toggleVibration.OnOptionChanged += OnVibrationChange;
		
		// The preset list must exist before SelectPreset runs its IndexOf lookups for Preset_A and
		// Preset_B.
		InitControllerPresetList();

        // For stick-up-jumps, index 1 means on, matching the label test for "on" in
        // ToggleStickUpJumps.
        toggleStickUpJumps.SetCurrentOption (controlSettings.stickUpJumps ? 1 : 0, false);

		customizeKeyboardButtons = customizeKeyboardParent.GetComponentsInChildren<UICustomizeInputButton>(true);
		customizeJoystickButtons = customizeJoystickParent.GetComponentsInChildren<UICustomizeInputButton>(true);


		// Vibration uses the opposite mapping: index 0 means vibrate, which is how
		// OnVibrationChange reads it back.
		toggleVibration.SetCurrentOption (controlSettings.vibrateControllers ? 0 : 1, false);
		controlSettings.OnSettingUpdated += OnSettingsUpdated;
	}

	void OnSettingsUpdated(){
		// As in the other tabs, only a hidden tab is resynced from the settings object.
		if (!isVisible){
			toggleStickUpJumps.SetCurrentOption (controlSettings.stickUpJumps ? 1 : 0, false);
			toggleVibration.SetCurrentOption (controlSettings.vibrateControllers ? 0 : 1, false);
		}
	}
	void OnVibrationChange(int arg1, string arg2){

		controlSettings.vibrateControllers = arg1 == 0;
		SaveChanges ();
	}


	/// <summary>
	/// Handles a pick in the device selector. The name "Keyboard" is the marker
	/// PopulateControllerList adds for the keyboard. Any other entry is treated as a joystick whose
	/// Rewired id arrives boxed in controllerId and is unboxed with an int cast.
	/// </summary>
	void OnCustomizeInputdeviceChange(int index, string controllerName, object controllerId){
		if (controllerName == "Keyboard") {
			// Keyboard controller index 0 is used, matching the single keyboard entry added to the
			// list.
			Controller keyboardController = ReInput.controllers.GetController (ControllerType.Keyboard, 0);
            currentController = keyboardController;
			customizeKeyboardParent.gameObject.SetActive (true);
			customizeJoystickParent.gameObject.SetActive (false);


			for (int i = 0; i < customizeKeyboardButtons.Length; i++) {
				customizeKeyboardButtons [i].Setup (keyboardController, this);
			}
            ShowControllerIcon(ControllerFonts.Keyboard);

        } else {
			//setup joysticks
			Controller c = ReInput.controllers.GetController (ControllerType.Joystick, (int)controllerId);
			// Loads the system player's maps for this joystick with its stored preset before the
			// remap buttons below are set up against it.
			JoystickMapper.Instance.LoadControllerMaps (MenuSelections.Instance.MainPrefs, ReInput.players.SystemPlayer, c, GameSettings.CurrentSettings.ControlSettings.GetControllerPreset(c));
			currentController = c;
			customizeKeyboardParent.gameObject.SetActive (false);
			customizeJoystickParent.gameObject.SetActive (true);



			for (int i = 0; i < customizeJoystickButtons.Length; i++) {
				customizeJoystickButtons [i].Setup (c, this);
			}

			// Syncs the preset picker to this joystick and loads its maps again with the same
			// stored preset.
			SelectPreset (c);
            Rewired.Controller rewiredController = ReInput.controllers.GetController(Rewired.ControllerType.Joystick, (int) controllerId); 
            ControllerFonts controllerFont = PlayerSetup.GetControllerFont(rewiredController);
            ShowControllerIcon(controllerFont);
        }
		// One panel was switched on and the other off above, so the grid is laid out again.
		mainGrid.Reposition ();
	}

    /// <summary>
    /// Fades in the icon for the given font and fades out the previous selection, then records the
    /// new font. A font with no spawned icon is not among the keys, so nothing fades in for it. If
    /// the new font equals the old selection, that icon is simply faded in again.
    /// </summary>
    private void ShowControllerIcon(ControllerFonts controllerFont) {
        foreach (var font in controllerIcons.Keys) {
            if (controllerFont == font) {
                FadeInIcon(font);
            }
            else if (selectedController == font) {
                FadeOutIcon(font);
            }
                
        }
        selectedController = controllerFont;
    }

    void FadeInIcon(ControllerFonts font) {
        // The clip is looked up by name, so the icon prefab's Animation must contain clips with
        // exactly these names.
        controllerIcons[font].Play("FadeControllerIconIn");
    }

    void FadeOutIcon(ControllerFonts font) {
        controllerIcons[font].Play("FadeControllerIconOut");
    }

	/// <summary>
	/// Adds a "Custom" entry when the joystick has a saved custom map for either the character
	/// layout or the menu layout. The entry is added at most once and is removed only by
	/// RevertToDefaults. The stored preset is then turned into a picker index. A preset outside the
	/// three cases leaves the index at 0, and a missing label makes IndexOf return -1, which is
	/// passed on unchanged.
	/// </summary>
	void SelectPreset(Controller c){
		if (JoystickMapper.Instance.HasCustomJoystickMap (MenuSelections.Instance.MainPrefs, c, "CharacterController") ||
		    JoystickMapper.Instance.HasCustomJoystickMap (MenuSelections.Instance.MainPrefs, c, JoystickMapper.GetMenuControlLayout ())) {
			if (!toggleControllerPreset.options.Contains ("Custom")) {
				toggleControllerPreset.options.Add ("Custom");
			}
		}

		int index = 0;
		switch ( controlSettings.GetControllerPreset(c)) {
		case ControlSettings.SettingsControllerPreset.PresetA:
			index = toggleControllerPreset.options.IndexOf ("Preset_A");
			break;
		case ControlSettings.SettingsControllerPreset.PresetB:
			index = toggleControllerPreset.options.IndexOf ("Preset_B");
			break;
		case ControlSettings.SettingsControllerPreset.Custom:
			index = toggleControllerPreset.options.IndexOf ("Custom");
			break;
		default:
			break;
		}
		JoystickMapper.Instance.LoadControllerMaps (MenuSelections.Instance.MainPrefs, ReInput.players.SystemPlayer, c, GameSettings.CurrentSettings.ControlSettings.GetControllerPreset(c));
		toggleControllerPreset.SetCurrentOption (index,false);
	}

	/// <summary>
	/// Resets the picker to the two built-in presets; SelectPreset appends "Custom" later when
	/// needed.
	/// </summary>
	void InitControllerPresetList(){
		List<string> names = new List<string> ();
		names.Add ("Preset_A");
		names.Add ("Preset_B");

		toggleControllerPreset.options = names;
	}

	public override void Show(){
		base.Show ();
		uiInputMappings.ShowInputs ();

		// Uses the player who last pressed pause if gameplay is running and that index is not
		// negative; otherwise player 0.
		int playerIndex = 0;
		if (GameplayController.Instance != null && GameplayController.Instance.PlayerIndexLastPressedPause >= 0){
			playerIndex = GameplayController.Instance.PlayerIndexLastPressedPause;
		}
		PopulateControllerList (playerIndex);
		SettingsMenuView parent=(SettingsMenuView)parentMenuView;
		if (parent){
			parent.inputTipResetToDefaults.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Builds parallel name and id lists, where position i of each describes the same device. The
	/// keyboard comes first if Rewired reports one. Each joystick owned by the system player that
	/// IsWholeControllerConnected accepts follows, unless a joystick with the same controller
	/// identifier was already added. For example, a keyboard and two joysticks sharing one
	/// identifier produce two entries.
	/// </summary>
	void PopulateControllerList(int playerIndex){
		PlayerSetup playersetup = MenuSelections.Instance.GetPlayerSetup (playerIndex);
        // Builds the label from localized pieces, for example the key "P1" for player index 0,
        // followed by the localized name of that player's active controller.
        labelControllerName.text = Localization.Get("P" + (playerIndex + 1)) + " " + Localization.Get("CONTROLLER") + ": " + Localization.Get(TextUtils.LocalizationKey(playersetup.ActiveControllerName()));
		
		List<object> controllerIds = new List<object>();
		List<string> controllerNames =  new List<string>();

		System.Collections.Generic.IList<Joystick> joysticks = ReInput.players.SystemPlayer.controllers.Joysticks;
		Keyboard keyboard = ReInput.controllers.Keyboard;

		if (keyboard != null) {
			controllerNames.Add ("Keyboard");
			controllerIds.Add (keyboard.id);
		}


		List<string> addedIdentifier = new List<string> ();
		for (int i = 0; i < joysticks.Count; i++) {
			if (JoystickMapper.Instance.IsWholeControllerConnected (joysticks [i])) {
				if (!addedIdentifier.Contains(JoystickMapper.GetControllerIdentifier (joysticks[i]))){ 
					addedIdentifier.Add(JoystickMapper.GetControllerIdentifier (joysticks [i]));
					controllerNames.Add (joysticks [i].name + "");
					controllerIds.Add (joysticks [i].id);
				}
			}
		}
		addedIdentifier = null;




		// Icons are spawned only when the device selector is enabled; otherwise the icon grid
		// stays empty.
		if (toggleCustomizeInputDevice.IsEnabled) {
			ShowOnlyConnectedControllersIcons (controllerNames, controllerIds);
		}



		// The selector row is shown only when there is more than one device, so with just the
		// keyboard it is hidden.
		toggleCustomizeInputDevice.transform.parent.gameObject.SetActive (controllerNames.Count > 1);
		mainGrid.Reposition ();

		toggleCustomizeInputDevice.SetOptions(controllerNames, controllerIds);
		// At index 0 the handler is called directly so the first device's panel and buttons get
		// set up. Any other index is reset to 0 instead.
		if(toggleCustomizeInputDevice.CurrentOptionIndex == 0){
			OnCustomizeInputdeviceChange (toggleCustomizeInputDevice.CurrentOptionIndex, toggleCustomizeInputDevice.GetCurrentOption(), toggleCustomizeInputDevice.GetCurrentValue());
		} else {
			toggleCustomizeInputDevice.SetCurrentOption (0, false);
		}
	}
    
    public override void Hide(Action onHideDelayed) {
        // Icons are destroyed before the base hide runs, so the next Show starts with an empty
        // dictionary.
        ClearIcons();
        base.Hide(onHideDelayed);
    }

    void ClearIcons() {
        foreach (var font in controllerIcons.Keys) {
            Destroy(controllerIcons[font].gameObject);
        }
        controllerIcons.Clear();
    }

    /// <summary>
    /// Spawns an icon per listed device. The keyboardAdded flag and SpawnButton's dictionary check
    /// give each font at most one icon. Objects are named by running index, for example
    /// "0_Controller" for the keyboard and "1_controller" for the next entry. A repeated font
    /// renames its existing icon.
    /// </summary>
    void ShowOnlyConnectedControllersIcons(List<string> controllerNames, List<object> controllerIds){
        int controllerIndex = 0;
        bool keyboardAdded = false;
        for (int i = 0; i < controllerNames.Count; i++) {
			
			if (controllerNames[i] == "Keyboard"){
                if (!keyboardAdded) {
                    GameObject go = SpawnButton(ControllerFonts.Keyboard);
                    go.name = controllerIndex  + "_Controller";
                }
                keyboardAdded = true;
			} else {
				Rewired.Controller rewiredController = ReInput.controllers.GetController (ControllerType.Joystick, (int)controllerIds [i]); 
                ControllerFonts controllerFont = PlayerSetup.GetControllerFont(rewiredController);
                GameObject go = SpawnButton(controllerFont);
                go.name = controllerIndex + "_controller";
             }
            controllerIndex++;
        }
        
        gridControllersIcons.Reposition();
	}

    /// <summary>
    /// Returns the icon object for a font, instantiating it under the icon grid and choosing its
    /// texture only on first use. Both keyboard fonts share the keyboard texture. An unknown font
    /// logs an error and its icon's mainTexture is not set here.
    /// </summary>
    private GameObject SpawnButton(ControllerFonts controllerFont) {
        if (!controllerIcons.ContainsKey(controllerFont)) {
            var newGO = (GameObject)GameObject.Instantiate(customizeControllerPrefab, gridControllersIcons.transform);
            UITexture controllerIcon = newGO.GetComponent<UITexture>();
            Animation iconAnimator = newGO.GetComponent<Animation>();

            switch (controllerFont) {
                case ControllerFonts.Xbox:
                    controllerIcon.mainTexture = iconControllerXInput;
                    break;
                case ControllerFonts.PS4:
                    controllerIcon.mainTexture = iconControllerPS4;
                    break;
                case ControllerFonts.Keyboard:
                case ControllerFonts.KeyboardSecondary:
                    controllerIcon.mainTexture = iconControllerKeyboard;
                    break;
                case ControllerFonts.GameCube:
                    controllerIcon.mainTexture = iconControllerGamecube;
                    break;
                case ControllerFonts.SwitchHandheld:
                    controllerIcon.mainTexture = iconControllerSwitch;
                    break;
                case ControllerFonts.SwitchMiniL:
                    controllerIcon.mainTexture = iconControllerSwithMiniL;
                    break;
                case ControllerFonts.SwitchMiniR:
                    controllerIcon.mainTexture = iconControllerSwitchMiniR;
                    break;
                case ControllerFonts.SwitchPro:
                    controllerIcon.mainTexture = iconControllerSwtichPro;
                    break;
                case ControllerFonts.SwitchDual:
                    controllerIcon.mainTexture = iconControllerSwtichDual;
                    break;
                default:
                    Debug.LogError("Unknown controller, setup icons for it: " + controllerFont);
                    break;
            }
            controllerIcons.Add(controllerFont, iconAnimator);
        }
        return controllerIcons[controllerFont].gameObject;
	}

	protected override void OnDestroy ()
	{
		toggleStickUpJumps.OnOptionChanged -= ToggleStickUpJumps;
		toggleControllerPreset.OnOptionChanged -=ToggleControllerPreset;
		// controlSettings is still null if InitUI never ran, so the event is detached only when it
		// was set.
		if (controlSettings != null) {
			controlSettings.OnSettingUpdated -= OnSettingsUpdated;
		}
	}


	void ToggleStickUpJumps(int currentOptionIndex, string currentOptionString){
		// Reads the option label, not the index; any label other than "on", ignoring case, turns
		// the setting off. ApplySettings runs before the change is flagged.
		controlSettings.stickUpJumps = currentOptionString.ToLower() == "on";
		controlSettings.ApplySettings ();
		SaveChanges ();
	}

	void ToggleControllerPreset(int currentOptionIndex, string currentOptionString){
		// The option index is cast straight to the preset enum, so the list order Preset_A,
		// Preset_B, Custom decides which preset is stored.
		controlSettings.SetControlPreset (currentController, (ControlSettings.SettingsControllerPreset)currentOptionIndex);
		// Walks player setups 0 through 7. For each one whose Rewired player holds a joystick with
		// this id, it copies the preset from the current settings into that player's own settings
		// and reloads that player's maps.
		for (int j = 0; j < 8; j++) {
			PlayerSetup playerSetup = MenuSelections.Instance.GetPlayerSetup (j);
			Controller c = playerSetup.RewiredPlayer.controllers.GetController (ControllerType.Joystick, currentController.id);
			if (c != null) {
				playerSetup.ControlPreset = GameSettings.CurrentSettings.ControlSettings.GetControllerPreset (currentController);
				playerSetup.GameSettings.ControlSettings.SetControlPreset (currentController, playerSetup.ControlPreset);
                JoystickMapper.Instance.LoadControllerMaps (playerSetup.Prefs, playerSetup.RewiredPlayer, c, playerSetup.GameSettings.ControlSettings.GetControllerPreset (currentController));
			}
		}


		// The system player gets the same preset as the players above, loaded from the main player
		// setup's prefs.
		Controller systemController = ReInput.players.SystemPlayer.controllers.GetController (ControllerType.Joystick, currentController.id);
		JoystickMapper.Instance.LoadControllerMaps (MenuSelections.Instance.MainPlayerSetup.Prefs, ReInput.players.SystemPlayer, systemController, GameSettings.CurrentSettings.ControlSettings.GetControllerPreset (currentController));
		SaveChanges();
		// Redraws the mapping display and every joystick remap button after the maps were
		// reloaded.
		uiInputMappings.ShowInputs ();
		for (int i = 0; i < customizeJoystickButtons.Length; i++) {
			customizeJoystickButtons [i].SetCurrentMapping ();
		}
	}

	public override void SaveChanges(){
		if (IsVisible){
			GameSettings.CurrentSettings.ControlSettings.MarkedChanged(true);
		}
	}

	/// <summary>
	/// Clears stored presets, turns vibration back on, and resets both joystick and keyboard maps
	/// along with their saved copies. It then removes "Custom" from the picker, moves the picker
	/// back to the first preset and redraws every remap button. The settings are flagged before the
	/// maps are reset, and only while the tab is visible.
	/// </summary>
	public override void RevertToDefaults(){
		controlSettings.ClearControllerPreset ();
		controlSettings.vibrateControllers = true;
		SaveChanges ();
		JoystickMapper.Instance.RevertToDefaultJoystickMaps (); 
		JoystickMapper.Instance.RevertToDefaultKeyboardMaps ();
		JoystickMapper.Instance.ClearSaveKeyboardMaps ();
		JoystickMapper.Instance.ClearSaveJoystickMaps ();
		if (toggleControllerPreset.options.Contains ("Custom")) {
			toggleControllerPreset.options.Remove ("Custom");
		}
		toggleControllerPreset.SetCurrentOption (0, false);
		for (int i = 0; i < customizeKeyboardButtons.Length; i++) {
			customizeKeyboardButtons [i].SetCurrentMapping ();
		}

		for (int i = 0; i < customizeJoystickButtons.Length; i++) {
			customizeJoystickButtons [i].SetCurrentMapping ();
		}
	}


}
