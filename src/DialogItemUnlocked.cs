/*
 * Dialog announcing a newly unlocked pinata, mastery title or store item, with an OK button and an
 * optional equip or open-pinata action. One of three Setup overloads chooses the kind and clears
 * the others. When not returning from history, Show fills the dialog through the matching refresh
 * method and plays the unlock sound. Equip applies the item locally and online, or it hands the
 * dismissal callback on to a follow-up taunt dialog or to the pinata opening. Otherwise Hide runs
 * that callback once after closing.
 */
using UnityEngine;

public class DialogItemUnlocked : BaseMenuView
{
    public UILabel labelDialogTitle;
    public UIGrid gridButtons;
    public UISelectableWidget buttonOk;
    public UISelectableWidget buttonEquip;
    public UILabel labelButtonEquip;
    public UITexture textureStoreItem;
    public UITexture textureStoreItemCharacter;
    public UITexture texturePinata;
    public MasteryTitleBase masteryTitle;
    public UILabel labelMasteryTitle;
    public UILabel labelSkinForCharacter;
    public ProgressBarHorseshoeAnimated progressBarShards;
    public UITexture textureShard;
    public UIInputMappingEntry tipEquip;
    /// <summary>
    /// Title colour for pinatas; store items and mastery titles use their rarity colour instead.
    /// </summary>
    public Color defaultTitleColor;
    StoreItem _storeItem = null;
    Pinata.PinataType2 _pinataType;
    bool shardsCameFromPinata = false;
    bool pinataPurchasedNowFromStore = false;

    enum UnlockType
    {
        Pinata, MasteryTitle, StoreItem
    }

    /// <summary>
    /// Selects which refresh method Show runs; each Setup overload sets it.
    /// </summary>
    UnlockType unlockType = UnlockType.Pinata;

    /// <summary>
    /// Blocks a second equip or open action until the dialog is shown fresh again.
    /// </summary>
    bool equipClicked = false;

    /// <summary>
    /// Runs once when the dialog is dismissed, unless the equip handler has taken it over for a
    /// follow-up step.
    /// </summary>
    System.Action _callbackActionWhenHidingDialogue = null;

    public override bool IsVisible() {
        return gameObject.activeSelf;
    }

    public void Setup(StoreItem storeItem, System.Action callbackDialogueDismissed) {
        _storeItem = storeItem;
        _callbackActionWhenHidingDialogue = callbackDialogueDismissed;
        // Clearing the mastery title matters because the equip handler checks it before the store
        // item.
        masteryTitle = null;
        unlockType = UnlockType.StoreItem;
    }

    public void Setup(MasteryTitleBase masteryTitleBase, System.Action callbackDialogueDismissed) {
        masteryTitle = masteryTitleBase;
        _callbackActionWhenHidingDialogue = callbackDialogueDismissed;
        _storeItem = null;
        unlockType = UnlockType.MasteryTitle;
    }

    /// <summary>
    /// When the pinata was just bought in the store, the open-pinata action is hidden.
    /// </summary>
    public void Setup(Pinata.PinataType2 pinataType, System.Action callbackDialogueDismissed, bool _pinataPurchasedNowFromStore) {
        _callbackActionWhenHidingDialogue = callbackDialogueDismissed;
        pinataPurchasedNowFromStore = _pinataPurchasedNowFromStore;
        masteryTitle = null;
        _pinataType = pinataType;
        _storeItem = null;        
        unlockType = UnlockType.Pinata;
    }

    private void RefreshWithPinata() {
        labelDialogTitle.text = string.Format(Localization.Get("X_UNLOCKED"), Pinata.DisplayName(_pinataType));
        labelDialogTitle.color = defaultTitleColor;
        // Reads the texture from the main menu's store view, so this path expects a main menu
        // controller to exist.
        texturePinata.mainTexture = BaseMenuController<MainMenuController>.Instance.storeMenuView.PinataLargeTexture(_pinataType);
        textureStoreItem.transform.parent.gameObject.SetActive(false);
        texturePinata.transform.parent.gameObject.SetActive(true);
        textureShard.transform.parent.gameObject.SetActive(false);
        if (pinataPurchasedNowFromStore) {
            buttonEquip.gameObject.SetActive(false);
            tipEquip.gameObject.SetActive(false);
        }
        else {
            buttonEquip.gameObject.SetActive(true);
            labelButtonEquip.text = Localization.Get("OPEN_PINATA");
            tipEquip.gameObject.SetActive(true);
			tipEquip.labelInputName.text = Localization.Get("OPEN_PINATA");
        }
        uiInputTips.Reposition();
    }

    private void RefreshWithStoreItem() {
        labelDialogTitle.text = string.Format(Localization.Get("X_UNLOCKED"), Localization.Get(_storeItem.displayName));
        labelDialogTitle.color = StoreManager.RarityColor[_storeItem.itemRarity];
        // Characters and their skins use the larger character texture; other items use the regular
        // one.
        if (_storeItem is CharacterColorInfo || _storeItem is HeroInfo) {
            textureStoreItemCharacter.mainTexture = _storeItem.storeIcon;
            textureStoreItem.gameObject.SetActive(false);
            textureStoreItemCharacter.gameObject.SetActive(true);

            //Character skin has special case where they are big so they look different in store + have a text for character and skin name.
            if (_storeItem is CharacterColorInfo) {
                HeroInfo h = Singleton<StoreManager>.Instance.GetCharacterByStoreItem(_storeItem);

                // The skin caption appears only when the owning character is found; Show hides it
                // beforehand.
                if (h) {
                    labelSkinForCharacter.gameObject.SetActive(true);
                    labelSkinForCharacter.text = string.Format(Localization.Get("SKIN_FOR_X"), Localization.Get(h.displayName));
                }
            }
        }
        else {
            textureStoreItem.mainTexture = _storeItem.storeIcon;
            textureStoreItem.gameObject.SetActive(true);
            textureStoreItemCharacter.gameObject.SetActive(false);
        }
        textureStoreItem.mainTexture = _storeItem.storeIcon;
        textureStoreItem.transform.parent.gameObject.SetActive(true);
        texturePinata.transform.parent.gameObject.SetActive(false);
        textureShard.transform.parent.gameObject.SetActive(false);
        // Equip is offered only inside the main menu, and only when the player's progress allows
        // this item to be equipped.
        if (BaseMenuController<MainMenuController>.Instance != null && StoreManager.CanBeEquipped(Singleton<MenuSelections>.Instance.MainPlayerProgress, _storeItem)) {
            buttonEquip.gameObject.SetActive(true);
            labelButtonEquip.text = Localization.Get("EQUIP");
            tipEquip.gameObject.SetActive(true);
            tipEquip.labelInputName.text = Localization.Get("EQUIP");
        }
        else {
            buttonEquip.gameObject.SetActive(false);
            tipEquip.gameObject.SetActive(false);
        }
        uiInputTips.Reposition();
    }

    private void RefreshWithMasteryTitle() {
        labelDialogTitle.text = string.Format(Localization.Get("X_UNLOCKED"), Localization.Get("MASTERY_TITLE"));
        labelDialogTitle.color = StoreManager.RarityColor[masteryTitle.Rarity];
        // Shows the icon of the character the title belongs to, with the title's name in its own
        // label.
        textureStoreItemCharacter.mainTexture = masteryTitle.Character.storeIcon;
        textureStoreItem.gameObject.SetActive(false);
        textureStoreItemCharacter.gameObject.SetActive(true);
        textureStoreItem.transform.parent.gameObject.SetActive(true);
        texturePinata.transform.parent.gameObject.SetActive(false);
        textureShard.transform.parent.gameObject.SetActive(false);
        labelMasteryTitle.text = Localization.Get(masteryTitle.DisplayName);
        labelMasteryTitle.gameObject.SetActive(true);
        buttonEquip.gameObject.SetActive(true);
        labelButtonEquip.text = Localization.Get("EQUIP");
        tipEquip.gameObject.SetActive(true);
        tipEquip.labelInputName.text = Localization.Get("EQUIP");
        uiInputTips.Reposition();
    }

    public override void Show(bool fromHistory) {
        gameObject.SetActive(true);
        
        base.Show(fromHistory);

        // Handlers are added on every Show and removed in Hide, so each Show needs a matching Hide
        // to avoid double calls.
        buttonOk.OnButtonClick += ButtonOk_OnButtonClick;
        buttonEquip.OnButtonClick += ButtonEquip_OnButtonClick;

        // When coming back from history, the content and the equip lock stay as they were and the
        // sound is not replayed.
        if (!fromHistory) {
            equipClicked = false;
            labelMasteryTitle.gameObject.SetActive(false);
            labelSkinForCharacter.gameObject.SetActive(false);
            switch (unlockType) {
                case UnlockType.MasteryTitle:
                    RefreshWithMasteryTitle();
                    break;
                case UnlockType.StoreItem:
                    RefreshWithStoreItem();
                    break;
                default:
                    RefreshWithPinata();
                    break;
            }

            Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.itemUnlockedSound, null);
        }
        gridButtons.Reposition();
    }

    void ButtonOk_OnButtonClick(UISelectableWidget arg1, int arg2) {
        GameModeHandler.ActiveMenuController.PreviousView();
    }

    void ButtonEquip_OnButtonClick(UISelectableWidget arg1, int arg2) {
        // Mastery titles are checked first, then store items. With neither set, the dialog is for
        // a pinata, and this opens it.
        if (!equipClicked) {
            equipClicked = true;
            if (masteryTitle != null) {
                // The online equip is sent only when the local equip reports success; the dialog
                // closes either way.
                if (Singleton<StoreManager>.Instance.SetEquippedMasteryTitleLocal(masteryTitle)) {
                    Singleton<OnlineHelper>.Instance.EquipStoreItem(null, masteryTitle.Character.CharacterId);
                }
                GameModeHandler.ActiveMenuController.PreviousView();
            }
            else if (_storeItem != null) {
                if (_storeItem is StoreTauntEmoji) {
                    StoreTauntEmoji tauntEmoji = _storeItem as StoreTauntEmoji;
                        // The callback is taken out of the field before closing, so Hide does not
                        // run it. It runs when the taunt dialog finishes instead, followed by a
                        // refresh of the store's pinata section if the main menu exists.
                        System.Action hideCallback = _callbackActionWhenHidingDialogue;
                        _callbackActionWhenHidingDialogue = null;
                        GameModeHandler.ActiveMenuController.PreviousView();
                        GameModeHandler.ActiveMenuController.ShowEquipTauntEmojiDialogue(tauntEmoji, () => {
                            hideCallback.InvokeSafe();
                            if (BaseMenuController<MainMenuController>.Instance != null) {
                                BaseMenuController<MainMenuController>.Instance.storeMenuView.sectionPinatas.Refresh();                    
                            }                                
                        });
                }
                else if (Singleton<StoreManager>.Instance.EquipStoreItemLocal(_storeItem, StoreTauntEmoji.EmojiPosition.Left)) {
                    Singleton<OnlineHelper>.Instance.EquipStoreItem(_storeItem, null, StoreTauntEmoji.EmojiPosition.Left);
                    GameModeHandler.ActiveMenuController.PreviousView();
                }
                else {
                    GameModeHandler.ActiveMenuController.PreviousView();
                }
            }
            else {                  
                System.Action pinataCallback = _callbackActionWhenHidingDialogue;
                _callbackActionWhenHidingDialogue = null;
                GameModeHandler.ActiveMenuController.PreviousView();
                // The callback is handed to the pinata opening instead of to Hide. The coroutine
                // runs on StoreManager, so it does not depend on this dialog's GameObject, which
                // Hide deactivates.
                Singleton<StoreManager>.Instance.StartCoroutine(Singleton<StoreManager>.Instance.OpenPinata(_pinataType, pinataCallback));
            }
        }
        else {
            Debug.LogError("Tried to press equip/open pinata twice");
        }
    }

    public override void Hide(bool isInHistory) {
        _storeItem = null;
        // Removes the handlers added in Show.
        buttonOk.OnButtonClick -= ButtonOk_OnButtonClick;
        buttonEquip.OnButtonClick -= ButtonEquip_OnButtonClick;
        gameObject.SetActive(false);
        base.Hide(isInHistory);
        bool shouldHighlightTaunstTab = _storeItem is StoreTauntEmoji;
        // A pending dismissal callback runs once and is then cleared. With none pending, the
        // store's pinata section is refreshed if a main menu controller exists.
        if (_callbackActionWhenHidingDialogue != null && !shouldHighlightTaunstTab) {
            _callbackActionWhenHidingDialogue.InvokeSafe();
            _callbackActionWhenHidingDialogue = null;
        }
        else if (!shouldHighlightTaunstTab && BaseMenuController<MainMenuController>.Instance) {
            BaseMenuController<MainMenuController>.Instance.storeMenuView.sectionPinatas.Refresh();
        }
    }

    public override void HandleButtonPress(int playerIndex, MenuInputButton btn) {
        if (playerIndex == BaseMenuView.mainPlayerIndex) {
            switch (btn) {
                case MenuInputButton.Toggle:
                    // Toggle triggers the same action as the equip button, but only while its tip
                    // is shown; each refresh method shows or hides the tip together with the
                    // button.
                    if (tipEquip.gameObject.activeSelf) {
                        ButtonEquip_OnButtonClick(null, 0);
                    }
                    break;
                // For the main player, Back closes the dialog; other buttons and other players
                // fall through to the base view.
                case MenuInputButton.Back:
                    GameModeHandler.ActiveMenuController.PreviousView();
                    break;
                default:
                    base.HandleButtonPress(playerIndex, btn);
                    break;
            }
        }
        else {
            base.HandleButtonPress(playerIndex, btn);
        }
    }
}
