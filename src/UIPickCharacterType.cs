/*
 * A per-player row for choosing a character, whether a human or the AI controls it, which input
 * device it uses, and a fixed damage percentage. Initialize runs once from OnEnable. It fills the
 * character and device lists from the global config and Rewired, and subscribes to controller
 * connect and disconnect events, which OnDestroy removes again. Each OnEnable then copies the
 * player's current setup into the popups and shows or hides the detail controls. The popup
 * callbacks write choices back to saved prefs, the game mode handler, the gameplay controller and
 * the joystick mapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;

public class UIPickCharacterType : MonoBehaviour {

    public PlayerIndex playerIndex;
    public UILabel labelPlayerIndex;
    public UIPopupList popupListPickCharacter;
    public UIPopupList populListPickControledBy;
    public UIPopupList popupListPickInputDevice;

    [Space]
    public UILabel labelDamagePercent;
    public UISlider sliderDamagePercent;

    [Space]
    public UIToggle debugDMGToggle;

    /// <summary>
    /// Stored as popup item data, so a chosen entry can be turned back into a Rewired controller by
    /// type and id.
    /// </summary>
    struct ControllerInfo {
        public ControllerType controllerType;
        public int controllerID;
    }

    /// <summary>
    /// Fetched in PopulateCharacterList, so it is only set once Initialize has run.
    /// </summary>
    PlayerSetup currentPlayerSetup;
    UIGrid grid;
    bool initialized = false;

    Coroutine characterChangeCR;

    /// <summary>
    /// The slider's 0–1 range maps onto 0–300 percent.
    /// </summary>
    const int MAX_DAMAGE_PERCENT = 300;

    // Use this for initialization
    internal void Initialize () {
        if (initialized)
            return;

        grid = GetComponent<UIGrid>();

        // Balanced by the removals in OnDestroy; the initialized guard keeps them from being added
        // twice.
        ReInput.ControllerConnectedEvent += ReInput_ControllerConnectedEvent;
        ReInput.ControllerDisconnectedEvent += ReInput_ControllerDisconnectedEvent;

        PopulateCharacterList();
        PopulateControllerList();
        initialized = true;
	}

    private void ReInput_ControllerDisconnectedEvent(ControllerStatusChangedEventArgs controller) {
        popupListPickInputDevice.RemoveItem(controller.name);
    }

    private void ReInput_ControllerConnectedEvent(ControllerStatusChangedEventArgs controller) {
        // A newly connected device is added under its Rewired name with its type and id, and
        // removed by that same name on disconnect.
        popupListPickInputDevice.AddItem(controller.name, new ControllerInfo { controllerType = controller.controllerType, controllerID = controller.controllerId });
    }

    void PopulateCharacterList() {
        // The player index is zero-based, so the first player is labelled "P1:".
        labelPlayerIndex.text = "P" + ((int)playerIndex + 1) + ":";
        popupListPickCharacter.Clear();
        // "None" is always the first entry; choosing it disables the player in
        // OnPopupListPickCharacterChanged.
        popupListPickCharacter.AddItem("None");

        currentPlayerSetup = MenuSelections.Instance.GetPlayerSetup((int)playerIndex);
        
        foreach (var item in EntryPoint.GLOBAL_CONFIG.store.characters) {
            popupListPickCharacter.AddItem(item.CharacterId);
        }
    }

    void SelectCurrentCharacter() {
        string currentCharacter = "None";

        if (currentPlayerSetup.Hero != null && currentPlayerSetup.Hero != null) {
            currentCharacter = currentPlayerSetup.Hero.CharacterId;
        }

        popupListPickCharacter.Set(currentCharacter, false);
    }

    void PopulateControllerList() {
        var player = currentPlayerSetup.RewiredPlayer;
        var controllers = player.controllers.Controllers;

        popupListPickInputDevice.items.Clear();
        foreach (var controller in Rewired.ReInput.controllers.Controllers) {
            ControllerInfo currentControllerInfo = new ControllerInfo { controllerType = controller.type, controllerID = controller.id };

            switch (controller.type) {
                // A keyboard is listed twice, suffixed " 1" and " 2", with the same controller
                // info. OnPopupInputDeviceChanged tells the two apart by the label text to pick
                // primary or secondary binds. Mice and custom controllers are not offered.
                case ControllerType.Keyboard:

                    popupListPickInputDevice.AddItem(controller.name + " 1", currentControllerInfo);
                    popupListPickInputDevice.AddItem(controller.name + " 2", currentControllerInfo);
                    break;
                case ControllerType.Joystick:

                    popupListPickInputDevice.AddItem(controller.name, currentControllerInfo);
                    break;
                case ControllerType.Mouse:
                case ControllerType.Custom:
                default:
                    break;
            }

        }
    }

    void SetCurrentInputDevice() {
        var player = currentPlayerSetup.RewiredPlayer;
        IEnumerable<Controller> controllers = player.controllers.Controllers;

        Controller firstSelectableController = null;

        // A joystick assigned to the player takes priority. Otherwise keyboard ownership picks the
        // primary or secondary entry, and if neither applies the popup keeps its previous value.
        if (currentPlayerSetup.RewiredPlayer.controllers.joystickCount > 0) {
            firstSelectableController = currentPlayerSetup.RewiredPlayer.controllers.Joysticks[0];
        }

        if (firstSelectableController != null) {
            popupListPickInputDevice.value = firstSelectableController.name;
        } else if (JoystickMapper.Instance.IsPrimaryKeyboadOwner(player)) {
            popupListPickInputDevice.value = "Keyboard 1";
        } else if (JoystickMapper.Instance.IsSecondaryKeyboardOwner(player)) {
            popupListPickInputDevice.value = "Keyboard 2";
        }
    }

    void ShowCharacterInfo() {
        // The damage controls, control-type popup and debug toggle appear only when a hero exists.
        // The device popup also requires Player control.
        var hasCharacter = currentPlayerSetup.Hero != null;

        labelDamagePercent.gameObject.SetActive(hasCharacter);
        sliderDamagePercent.gameObject.SetActive(hasCharacter);
        populListPickControledBy.gameObject.SetActive(hasCharacter);
        debugDMGToggle.gameObject.SetActive(hasCharacter);

        popupListPickInputDevice.gameObject.SetActive(hasCharacter && populListPickControledBy.value == "Player");

        if (hasCharacter) {
            var targetController = GameplayController.Instance.GetController(playerIndex);
            // Damage is divided by 300 to place the slider, so 150 sets it to 0.5.
            sliderDamagePercent.Set(targetController.Damage / (float)MAX_DAMAGE_PERCENT, true);
        }

        // Children were just shown or hidden, so the grid lays them out again.
        grid.Reposition();
    }

    public void ToggleDebugDamage() {
        if (currentPlayerSetup != null && currentPlayerSetup.Hero != null) {
            var targetController = GameplayController.Instance.GetController(playerIndex);

            targetController.UseDebugDamage = debugDMGToggle.value;
        }
    }
    #region interface
    void OnEnable() {
        // Initialize only does work the first time, so later enables just re-sync the selections
        // below.
        Initialize();

        // settup the player menu selection and change between Player or AI control
        SetCurrentInputDevice();
        if (currentPlayerSetup.Hero != null) {
            // The popup is selected by the ControlledBy enum name, and
            // OnPopupListControledByChanged compares that text with "Player".
            populListPickControledBy.Set(currentPlayerSetup.ControlledBy.ToString(), false);
        }

        SelectCurrentCharacter();
        ShowCharacterInfo();
    }

    private void OnDestroy() {
        ReInput.ControllerConnectedEvent -= ReInput_ControllerConnectedEvent;
        ReInput.ControllerDisconnectedEvent -= ReInput_ControllerDisconnectedEvent;
    }

    public void OnDamageSliderChanged() {
        if (initialized) {
            var targetController = GameplayController.Instance.GetController(playerIndex);
            // The slider value is truncated, so 0.333 gives 99. The result is written as debug
            // damage and, when a setup exists, as current damage.
            int p = (int)(sliderDamagePercent.value * MAX_DAMAGE_PERCENT);
            targetController.DebugDamage = p;
            labelDamagePercent.text = "Fixed Damage: " + p + "%";

            if (currentPlayerSetup != null) {
                targetController.Damage = p;
            } else {
                Debug.LogError("currentGameModePlayer = null");
            }
        }
    }

    public void OnPopupListPickCharacterChanged() {
        if (initialized) {
            // The choice is saved to prefs before the game state changes, including for "None".
            EntryPoint.Instance.SetCharacterNameInPrefs(playerIndex, popupListPickCharacter.value);

            if (popupListPickCharacter.value == "None") {
                // Disable the controlled player (good for destroying the existing character and for removing the player from spawn pool
                GameModeHandler.Instance.DisablePlayer(playerIndex);
            } else { 
                // Spawns the bot/character controller for this player
                if (currentPlayerSetup.Hero == null) {
                    // A controller is spawned only when the player has no hero yet.
                    Player targetPlayer = GameModeHandler.Instance.GetPlayer(playerIndex);
                    GameplayController.Instance.SpawnController(targetPlayer, null);
                }

                // Any earlier character change still running is stopped, so only the latest
                // selection is applied.
                if (characterChangeCR != null)
                    StopCoroutine(characterChangeCR);

                characterChangeCR = StartCoroutine(GameModeHandler.Instance.SetCharacterForPlayer(playerIndex, popupListPickCharacter.value, 0, true));
            }
            ShowCharacterInfo();
        }
    }

    public void OnPopupInputDeviceChanged() {
        // Nothing happens for entries without attached info. The player's keyboard maps, joysticks
        // and mapper input are all cleared before the chosen device is assigned.
        if (popupListPickInputDevice.data != null && initialized) {

            ControllerInfo currentControllerInfo = (ControllerInfo)popupListPickInputDevice.data;
            var controller = Rewired.ReInput.controllers.GetController(currentControllerInfo.controllerType, currentControllerInfo.controllerID);
            var player = currentPlayerSetup.RewiredPlayer;

            // remove the keyboard maps from the player
            player.controllers.maps.ClearMaps(ControllerType.Keyboard, true);
            // remove all the joystick controllers
            player.controllers.ClearControllersOfType(ControllerType.Joystick);
            // remove input from player
            JoystickMapper.Instance.RemoveInputFromPlayer(player);

            // assign input based on controller type
            switch (controller.type) {
                case ControllerType.Keyboard:

                    // if includes 1 goes for the primary keyboard binds, if includes 2 - goes for the secondary keyboard binds
                    if (popupListPickInputDevice.value.Contains("1")) {
                        JoystickMapper.Instance.AssignKeyboardToPlayer(player, true);
                    } else {
                        JoystickMapper.Instance.AssignKeyboardToPlayer(player, false);
                    }
                    break;
                case ControllerType.Joystick:

                    JoystickMapper.Instance.AssignJoystickToPlayer(controller, player);
                    break;
                case ControllerType.Custom:
                case ControllerType.Mouse:
                default:
                    break;
            }
        }
    }

    public void OnPopupListControledByChanged() {
        // Any value other than "Player" is treated as AI. The prefs are saved, a matching
        // controller is spawned, and the device popup is shown only for Player.
        if (populListPickControledBy.value == "Player") {
            EntryPoint.Instance.SetControlTypeInPrefs(playerIndex, CharacterControllerType.Player);
            GameModeHandler.Instance.SpawnCharacterController(playerIndex, CharacterControllerType.Player);

            popupListPickInputDevice.gameObject.SetActive(true);
        } else {
            EntryPoint.Instance.SetControlTypeInPrefs(playerIndex, CharacterControllerType.AI);
            GameModeHandler.Instance.SpawnCharacterController(playerIndex, CharacterControllerType.AI);

            popupListPickInputDevice.gameObject.SetActive(false);
        }
    }
    #endregion
}
