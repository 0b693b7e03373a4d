/*
 * A store grid cell that shows one StoreItem's icon, lock state, equipped marker, rarity-coloured
 * frame and optional exclusive label, and passes on equip requests. Both Show overloads run
 * UpdateData first, which stores the item in CurrentStoreItem and sets most visuals. Afterwards
 * the equipped marker comes from either a general equipped check or, in the character overload,
 * the per-character colour, taunt or win pose. ShowDarkerIfOwned dims owned items on top of Show.
 * EquipItem reads CurrentStoreItem, so a Show call must come before it.
 */
using UnityEngine;

public class StoreItemButton : UISelectableWidget {
    public UILabel labelExclusive;
    public UILabel labelName;
    public GameObject iconLocked;
    public GameObject iconEquipped;
    public UITexture characterTexture;
    public UITexture itemTexture;
    public UIWidget frameSelected;
    public UIWidget widgetMainButton;
    public Color darkerColor;

    public StoreItem CurrentStoreItem { get; set; }
    public bool colorFrameByRarity = true;

    /// <summary>
    /// Set only by the character overload of Show, and used as the key for the per-character
    /// equipped lookups there.
    /// </summary>
    private CharacterID CurrentCharacterID;

    public void Show(StoreItem storeItem, string exclusiveText = "") {
        UpdateData(storeItem, exclusiveText);

        // This reads CurrentStoreItem, not the argument. If UpdateData returned early, it checks
        // whichever item was stored before.
        iconEquipped.SetActive(Singleton<StoreManager>.Instance.IsItemEquipped(Singleton<MenuSelections>.Instance.MainPlayerProgress, CurrentStoreItem));
    }

    private void UpdateData(StoreItem storeItem, string exclusiveText = "") {
        // An inactive or destroyed button skips the whole update and keeps its previous
        // CurrentStoreItem and visuals.
        if (!gameObject || !gameObject.activeSelf) {
            return;
        }

        CurrentStoreItem = storeItem;

        if (colorFrameByRarity) {
            frameSelected.color = StoreManager.RarityColor[CurrentStoreItem.itemRarity];
        }

        if (labelName) {
            // The name label is hidden on every update and nothing in this class shows it again.
            labelName.gameObject.SetActive(false);
        }

        // Heroes and character colours draw into the character texture, and every other type draws
        // into the item texture. Exactly one of the two stays visible.
        if (storeItem is HeroInfo || storeItem is CharacterColorInfo) {
            characterTexture.mainTexture = CurrentStoreItem.storeIcon;
            characterTexture.gameObject.SetActive(true);
            itemTexture.gameObject.SetActive(false);
        } else {
            itemTexture.mainTexture = CurrentStoreItem.storeIcon;
            characterTexture.gameObject.SetActive(false);
            itemTexture.gameObject.SetActive(true);
        }

        iconLocked.SetActive(!Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, CurrentStoreItem));

        if (labelExclusive) {
            // An empty exclusive text hides the label's parent container. Any other text shows the
            // container with that text.
            if (exclusiveText != string.Empty) {
                labelExclusive.text = exclusiveText;
                labelExclusive.transform.parent.gameObject.SetActive(true);
            } else {
                labelExclusive.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    public void ShowDarkerIfOwned(StoreItem storeItem, string exclusiveText = "") {
        Show(storeItem, exclusiveText);

        // Owned items get darkerColor on both textures and a half-transparent main button. Unowned
        // items go back to white and full alpha, so reused buttons don't keep the dimmed look.
        if (Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, storeItem)) {
            itemTexture.color = darkerColor;
            characterTexture.color = darkerColor;
            if (widgetMainButton) {
                widgetMainButton.alpha = 0.5f;
            }
        } else {
            itemTexture.color = Color.white;
            characterTexture.color = Color.white;
            if (widgetMainButton) {
                widgetMainButton.alpha = 1.0f;
            }
        }
    }

    /// <summary>
    /// Only colours, taunts and win poses set the equipped marker here. For other types
    /// iconEquipped keeps whatever state it had, because UpdateData never touches it.
    /// </summary>
    public void Show(StoreItem storeItem, CharacterID characterID) {
        UpdateData(storeItem, string.Empty);
        CurrentCharacterID = characterID;

        if (CurrentStoreItem is CharacterColorInfo) {
            CharacterColorInfo equippedColor = Singleton<StoreManager>.Instance.GetEquippedColor(Singleton<MenuSelections>.Instance.MainPlayerProgress, CurrentCharacterID.ToString());
            // A reference comparison: the marker shows only when the equipped colour for this
            // character is this exact item.
            iconEquipped.SetActive(equippedColor == CurrentStoreItem);
            if (labelName) {
                labelName.gameObject.SetActive(false);
            }
        } else if (CurrentStoreItem is StoreTaunt) {
            iconEquipped.SetActive(CurrentStoreItem == Singleton<StoreManager>.Instance.GetEquippedTaunt(Singleton<MenuSelections>.Instance.MainPlayerProgress, CurrentCharacterID.ToString()));
        } else if (CurrentStoreItem is StoreWinPose) {
            iconEquipped.SetActive(CurrentStoreItem == Singleton<StoreManager>.Instance.GetEquippedWinPose(Singleton<MenuSelections>.Instance.MainPlayerProgress, CurrentCharacterID.ToString()));
        }
    }

    /// <summary>
    /// Locked items are ignored. Emoji open a dialogue that receives the callback. Other items are
    /// equipped locally in the Left emoji position and sent online only if the local equip returns
    /// true; in that path the callback is not invoked.
    /// </summary>
    public void EquipItem(System.Action callback) {
        if (Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, CurrentStoreItem)) {
            if (CurrentStoreItem is StoreTauntEmoji) {
                GameModeHandler.ActiveMenuController.ShowEquipTauntEmojiDialogue(
                    (StoreTauntEmoji)CurrentStoreItem, callback);
            } else if (Singleton<StoreManager>.Instance.EquipStoreItemLocal(CurrentStoreItem, StoreTauntEmoji.EmojiPosition.Left)) {
                Singleton<OnlineHelper>.Instance.EquipStoreItem(CurrentStoreItem, null, StoreTauntEmoji.EmojiPosition.Left);
            }
        }
    }

    /// <summary>
    /// charID is not used. The unlock check runs again inside the single-argument EquipItem.
    /// </summary>
    public void EquipItem(CharacterID charID, System.Action callback) {
        if (Singleton<StoreManager>.Instance.IsItemUnlocked(MenuSelections.Instance.MainPlayerProgress, CurrentStoreItem)) {
            EquipItem(callback);
        }
    }
}
