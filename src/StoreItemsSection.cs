/*
 * A store tab that lists the items of one category in a grid and shows per-category unlock counts
 * on the category buttons and in a progress bar. Show wires the category buttons, fills the counts
 * with GetTotals and builds the grid with PopulateItemsList; Hide unhooks the buttons. Selecting a
 * grid button previews the item in the character showcase and sets the overlay text and input tip.
 * Clicking equips an unlocked item or opens the matching pinata tab for a locked one.
 * PopulateItemsList reads the counts for its progress bar, so GetTotals has to run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoreItemsSection : TabView {
    public UIGrid gridItems;
    public StoreItemButton prefabStoreItem;
    public ProgressBarHorseshoeAnimated progressUnlocks;

    public CategoryButton buttonCategorySkins;
    public CategoryButton buttonCategoryGear;
    public CategoryButton buttonCategoryTaunts;
    public CategoryButton buttonCategoryAvatars;
    public CategoryButton buttonCategoryEffects;
    public CategoryButton buttonCategoryExclusives;

    public UILabel labelTitle;
    public ShowcaseOverlay showcaseOverlay;

    private StoreMenuView _parentView;
    private List<StoreItemButton> allItems = new List<StoreItemButton>();
    /// <summary>
    /// Consumed once: the first grid button built for this item becomes the selection, and then the
    /// field is cleared.
    /// </summary>
    private StoreItem storeItemToHighlight;

    public StoreItem StoreItemToHighlight {
        set { storeItemToHighlight = value; }
    }

    private Category currentCategory;

    int totalSkins;
    int totalGear;
    int totalTaunts;
    int totalAvatars;
    int totalEffects;
    int totalExclusives;

    int unlockedSkins;
    int unlockedGear;
    int unlockedTaunts;
    int unlockedAvatars;
    int unlockedEffects;
    int unlockedExclusives;

    /// <summary>
    /// Fills the total/unlocked pair of each category and writes them as "unlocked/total" labels.
    /// Taunts add up three store lists and effects add up three more. For example, taunts 10/20,
    /// win poses 3/5 and emojis 2/5 give a taunts label of "15/30".
    /// </summary>
    private void GetTotals() {
        var playerProgress = MenuSelections.Instance.MainPlayerProgress;

        totalSkins = Singleton<StoreManager>.Instance.CalculateTotalCharacterSkinColors(playerProgress, out unlockedSkins, false, true);
        totalGear = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(playerProgress, StoreManager.STORE.gears, out unlockedGear, false, false, true);

        int totalTaun = 0;
        int totalWin = 0;
        int totalEmo = 0;
        int unlockedTaun = 0;
        int unlockedWin = 0;
        int unlockedEmo = 0;

        totalTaun = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(playerProgress, StoreManager.STORE.taunts, out unlockedTaun, false, false, true);
        totalWin = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(playerProgress, StoreManager.STORE.winPoses, out unlockedWin, false, false, true);
        totalEmo = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(playerProgress, StoreManager.STORE.tauntEmojis, out unlockedEmo, false, false, true);
        totalTaunts = totalTaun + totalWin + totalEmo;
        unlockedTaunts = unlockedTaun + unlockedWin + unlockedEmo;

        // Unlike the other calls, this one passes true as the fifth argument.
        totalAvatars = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(playerProgress, StoreManager.STORE.avatarIcons, out unlockedAvatars, false, true, true);

        int totalKO = 0;
        int totalFlyEffects = 0;
        int totalSuperKnockback = 0;
        int unlockedKO = 0;
        int unlockedFlyEffects = 0;
        int unlockedSuperKnockback = 0;

        totalFlyEffects = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(playerProgress, StoreManager.STORE.effectsKnockbackFlyTrails, out unlockedFlyEffects, false, false, true);
        totalKO = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(playerProgress, StoreManager.STORE.effectsKO, out unlockedKO, false, false, true);
        totalSuperKnockback = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(playerProgress, StoreManager.STORE.effectsSuperKnockback, out unlockedSuperKnockback, false, false, true);
        totalExclusives = Singleton<StoreManager>.Instance.CalculateTotalExlusivesUnlocked(out unlockedExclusives);

        totalEffects = totalFlyEffects + totalKO + totalSuperKnockback;
        unlockedEffects = unlockedFlyEffects + unlockedKO + unlockedSuperKnockback;

        buttonCategorySkins.labelTotalUnlocks.text = unlockedSkins + "/" + totalSkins;
        buttonCategoryGear.labelTotalUnlocks.text = unlockedGear + "/" + totalGear;
        buttonCategoryTaunts.labelTotalUnlocks.text = unlockedTaunts + "/" + totalTaunts;
        buttonCategoryAvatars.labelTotalUnlocks.text = unlockedAvatars + "/" + totalAvatars;
        buttonCategoryEffects.labelTotalUnlocks.text = unlockedEffects + "/" + totalEffects;
        buttonCategoryExclusives.labelTotalUnlocks.text = unlockedExclusives + "/" + totalExclusives;
    }

    /// <summary>
    /// Rebuilds the grid for currentCategory: it clears the old buttons and their handlers, sets
    /// the title and progress bar, and adds the buttons in config order. The first button added
    /// becomes the default selection, unless one matches storeItemToHighlight.
    /// </summary>
    public void PopulateItemsList() {
        UIGridListsWithPrefabsHelper.ClearGridList(gridItems, ref allItems, NewItem_OnButtonClick, NewItem_OnSelectionChanged);

        StoreItemButton itemToSelect = null;

        switch (currentCategory) {
            case Category.Skins: {
                labelTitle.text = Localization.Get("SKINS");
                // The bar gets the unlocked count, the unlocked fraction and the total. For
                // example, 12 of 48 skins gives 0.25.
                progressUnlocks.Show(unlockedSkins, (float)unlockedSkins / totalSkins, 0.2f, totalSkins);

                var sortedCharacters = new List<HeroInfo>(EntryPoint.GLOBAL_CONFIG.store.characters);
                StoreManager.SortByStoreOrder(sortedCharacters);

                // Characters are sorted into store order. Placeholder or hidden heroes contribute
                // none of their colour variations.
                foreach (var hero in sortedCharacters) {
                    if (!hero.placeholder && !hero.HiddenInStore) {
                        AddCollectionToGrid(hero.colorVariations, ref itemToSelect, true, true);
                    }
                }
                break;
            }
            case Category.Gear: {
                labelTitle.text = Localization.Get("GEAR");
                progressUnlocks.Show(unlockedGear, (float)unlockedGear / totalGear, 0.2f, totalGear);

                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.gears, ref itemToSelect, false, true);
                break;
            }
            case Category.Taunts: {
                labelTitle.text = Localization.Get("TAUNTS");
                progressUnlocks.Show(unlockedTaunts, (float)unlockedTaunts / totalTaunts, 0.2f, totalTaunts);

                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.taunts, ref itemToSelect, false, true);
                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.winPoses, ref itemToSelect, false, true);
                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.tauntEmojis, ref itemToSelect, false, true);

                // Opening this category places a random main character on the showcase.
                MainMenuController.Instance.characterShowcase.ShowCharacter(Singleton<StoreManager>.Instance.RandomMainCharacter());

                break;
            }
            case Category.Avatars: {
                labelTitle.text = Localization.Get("AVATARS");
                progressUnlocks.Show(unlockedAvatars, (float)unlockedAvatars / totalAvatars, 0.2f, totalAvatars);

                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.avatarIcons, ref itemToSelect, true, true);
                break;
            }
            case Category.Effects: {
                labelTitle.text = Localization.Get("EFFECTS");
                progressUnlocks.Show(unlockedEffects, (float)unlockedEffects / totalEffects, 0.2f, totalEffects);

                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.effectsKO, ref itemToSelect, true, true);
                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.effectsKnockbackFlyTrails, ref itemToSelect, true, true);
                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.effectsSuperKnockback, ref itemToSelect, true, true);
                break;
            }
            case Category.Exclusives: {
                labelTitle.text = Localization.Get("EXCLUSIVES");
                progressUnlocks.Show(unlockedExclusives, (float)unlockedExclusives / totalExclusives, 0.2f, totalExclusives);

                // Exclusives come from every entry in StoreManager.AllItems instead of config
                // arrays, with no default-unlocked filter. AddStoreItemToGrid still drops
                // placeholders and hidden items that are locked.
                foreach (var item in Singleton<StoreManager>.Instance.AllItems) {
                    if (item.Value.exclusiveItem) {
                        AddStoreItemToGrid(ref itemToSelect, item.Value);
                    }
                }
                break;
            }
        }

        MoveSelectionToCategoryButton();
        gridItems.Reposition();

        // The selection is applied now and again one frame later through SelectDelayedCR.
        if (itemToSelect) {
            StartCoroutine(SelectDelayedCR(itemToSelect));
            MainMenuController.Instance.GetActiveView().SetSelectedObject(BaseMenuView.mainPlayerIndex, itemToSelect);
        }

        // Repositions a frame later and resets the scroll view, after the new buttons have been
        // laid out.
        StartCoroutine(RepositionGrid());
    }

    private IEnumerator SelectDelayedCR(StoreItemButton buttonToSelect) {
        yield return null;
        MainMenuController.Instance.GetActiveView().SetSelectedObject(BaseMenuView.mainPlayerIndex, buttonToSelect);
    }

    /// <summary>
    /// An item passes if it isn't unlocked by default. A default-unlocked item passes only when
    /// showEvenDefaultUnlockedItems is true and the item is usable. Exclusives are then dropped
    /// when excludeExclusives is true. For example, gear calls this with false, so default-unlocked
    /// gear is never listed.
    /// </summary>
    private void AddCollectionToGrid(StoreItem[] collection, ref StoreItemButton selectedItem, bool showEvenDefaultUnlockedItems = false, bool excludeExclusives = true) {
        foreach (var item in collection) {
            if (!item.unlockedByDefault || (showEvenDefaultUnlockedItems && Singleton<StoreManager>.Instance.IsItemUsable(MenuSelections.Instance.MainPlayerProgress, item))) {
                if (!excludeExclusives || !item.exclusiveItem) {
                    AddStoreItemToGrid(ref selectedItem, item);
                }
            }
        }
    }

    private void AddStoreItemToGrid(ref StoreItemButton selectedItem, StoreItem storeItem) {
        // Placeholders never get a button. Hidden items get one only once unlocked.
        if (!storeItem.placeholder && (!storeItem.HiddenInStore || Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, storeItem))) {
            StoreItemButton item = UIGridListsWithPrefabsHelper.CreateListItem(gridItems, prefabStoreItem, ref allItems);
            if (item) {
                item.OnButtonClick += NewItem_OnButtonClick;
                item.OnSelectionChanged += NewItem_OnSelectionChanged;
                item.Show(storeItem);

                // Only the first button created in a populate pass becomes the fallback selection,
                // since selectedItem starts as null in PopulateItemsList.
                if (selectedItem == null) {
                    selectedItem = item;
                }

                if (storeItemToHighlight != null && storeItem == storeItemToHighlight) {
                    selectedItem = item;
                    storeItemToHighlight = null;
                }
            }
        }
    }

    /// <summary>
    /// Acts only when a button becomes selected, not when it loses selection. It first previews the
    /// item on the showcase according to its type, then fills the overlay and input tip from the
    /// unlock state.
    /// </summary>
    private void NewItem_OnSelectionChanged(UISelectableWidget button, OnPlayerSelectArgs playerSelectArgs) {
        if (playerSelectArgs.selected) {
            StoreItem storeItem = ((StoreItemButton)button).CurrentStoreItem;

            if (storeItem is StoreTauntEmoji) {
                MainMenuController.Instance.characterShowcase.SpawnEmoji((StoreTauntEmoji)storeItem);
            } else if (storeItem is CharacterColorInfo) {
                HeroInfo hero = Singleton<StoreManager>.Instance.GetCharacterByStoreItem(storeItem);

                MainMenuController.Instance.characterShowcase.ShowCharacter(hero, (CharacterColorInfo)storeItem);
            } else if (storeItem is StoreGear) {
                StoreGear storeGear = (StoreGear)storeItem;

                List<HeroInfo> compatibleHeroes = Singleton<StoreManager>.Instance.GetAllCompatibleHeroes(storeGear);
                // Shows a random compatible hero wearing the gear. The integer Random.Range
                // excludes its upper bound, so the index stays within the list.
                MainMenuController.Instance.characterShowcase.ShowCharacter(compatibleHeroes[Random.Range(0, compatibleHeroes.Count)], null, storeGear);
            } else {
                MainMenuController.Instance.characterShowcase.HideCurrentCharacter();
                MainMenuController.Instance.characterShowcase.ShowShowcase();
            }

            if (Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, storeItem)) {
                // Unlocked stages hide the overlay and clear the tip. Other unlocked items show
                // their name and the EQUIP tip.
                if (storeItem is StageInfo) {
                    showcaseOverlay.gameObject.SetActive(false);
                    _parentView.UpdateInputTip(string.Empty);
                } else {
                    showcaseOverlay.Show(Localization.Get(storeItem.displayName), string.Empty, StoreManager.RarityColor[storeItem.itemRarity]);
                    _parentView.UpdateInputTip(Localization.Get("EQUIP"));
                }
            } else {
                // Among locked items, exclusives are checked first and show the exclusives
                // description with no tip.
                if (storeItem.exclusiveItem) {
                    showcaseOverlay.Show(Localization.Get(storeItem.displayName), Localization.Get("EXCLUSIVES_DESCRIPTION"), StoreManager.RarityColor[storeItem.itemRarity]);
                    _parentView.UpdateInputTip(string.Empty);
                } else if (storeItem is StageInfo) {
                    // For a mastery-reward stage, the owning hero is found by
                    // masteryStageUnlockStoreID. Its name and the number 5 fill the format. If no
                    // hero matches, the name stays empty.
                    if (Singleton<StoreManager>.Instance.IsMasteryRewardItem(storeItem.storeID)) {
                        string unlockHero = string.Empty;
                        foreach (HeroInfo hero in StoreManager.STORE.characters) {
                            if (hero.masteryStageUnlockStoreID == storeItem.storeID) {
                                unlockHero = Localization.Get(hero.displayName);
                                break;
                            }
                        }

                        showcaseOverlay.Show(Localization.Get(storeItem.displayName), string.Format(Localization.Get("UNLOCK_AT_X_MASTERY_Y"), unlockHero, 5), StoreManager.RarityColor[storeItem.itemRarity]);
                        _parentView.UpdateInputTip(string.Empty);
                    } else {
                        showcaseOverlay.Show(Localization.Get(storeItem.displayName), string.Format(Localization.Get("UNLOCK_IN_X_PINATA"), Pinata.DisplayName(Pinata.PinataType2.Effects)), StoreManager.RarityColor[storeItem.itemRarity]);
                        _parentView.UpdateInputTip(Localization.Get("UNLOCK_ITEM"));
                    }
                } else if (storeItem is CharacterColorInfo) {
                    showcaseOverlay.Show(Localization.Get(storeItem.displayName), string.Format(Localization.Get("UNLOCK_IN_X_PINATA"), Pinata.DisplayName(Pinata.PinataType2.Visuals)), StoreManager.RarityColor[storeItem.itemRarity]);
                    _parentView.UpdateInputTip(Localization.Get("UNLOCK_ITEM"));
                } else if (storeItem is StoreKnockbackFlyEffect || storeItem is StoreKOEffect || storeItem is StoreSuperKnockbackEffect) {
                    showcaseOverlay.Show(Localization.Get(storeItem.displayName), string.Format(Localization.Get("UNLOCK_IN_X_PINATA"), Pinata.DisplayName(Pinata.PinataType2.Effects)), StoreManager.RarityColor[storeItem.itemRarity]);
                    _parentView.UpdateInputTip(Localization.Get("UNLOCK_ITEM"));
                } else if (storeItem is StoreGear) {
                    if (storeItem.exclusiveItem) {
                        showcaseOverlay.Show(Localization.Get(storeItem.displayName), Localization.Get("EXCLUSIVES_DESCRIPTION"), StoreManager.RarityColor[storeItem.itemRarity]);
                        _parentView.UpdateInputTip(string.Empty);
                    } else {
                        showcaseOverlay.Show(Localization.Get(storeItem.displayName), string.Format(Localization.Get("UNLOCK_IN_X_PINATA"), Pinata.DisplayName(Pinata.PinataType2.Effects)), StoreManager.RarityColor[storeItem.itemRarity]);
                        _parentView.UpdateInputTip(Localization.Get("UNLOCK_ITEM"));
                    }
                } else {
                    // Every other locked type points to the Taunts pinata.
                    showcaseOverlay.Show(Localization.Get(storeItem.displayName), string.Format(Localization.Get("UNLOCK_IN_X_PINATA"), Pinata.DisplayName(Pinata.PinataType2.Taunts)), StoreManager.RarityColor[storeItem.itemRarity]);
                    _parentView.UpdateInputTip(Localization.Get("UNLOCK_ITEM"));
                }
            }
        }
    }

    /// <summary>
    /// Subscribes the six category handlers on every Show, and Hide removes them. The two calls
    /// must stay paired, or repeat subscriptions would run PopulateItemsList more than once per
    /// click.
    /// </summary>
    public override void Show() {
        _parentView = parentMenuView as StoreMenuView;
        _parentView.UpdateInputTip("");

        gameObject.SetActive(true);

        base.Show();

        buttonCategorySkins.OnButtonClick += CategorySkins_OnButtonClick;
        buttonCategoryGear.OnButtonClick += CategoryGear_OnButtonClick;
        buttonCategoryTaunts.OnButtonClick += CategoryTaunts_OnButtonClick;
        buttonCategoryAvatars.OnButtonClick += CategoryAvatars_OnButtonClick;
        buttonCategoryEffects.OnButtonClick += CategoryEffects_OnButtonClick;
        buttonCategoryExclusives.OnButtonClick += ButtonCategoryExclusives_OnButtonClick;

        GetTotals();
        PopulateItemsList();

        MainMenuController.Instance.characterShowcase.FocusOnTarget(MainMenuController.Instance.characterShowcase.focusPointCharacter);
    }

    /// <summary>
    /// Re-shows each button with its own item, so the lock and equipped markers reflect an equip
    /// that just happened.
    /// </summary>
    private void RefreshItems() {
        foreach (StoreItemButton item in allItems) {
            item.Show(item.CurrentStoreItem);
        }
    }

    /// <summary>
    /// Clears all six active frames first, so exactly one frame is lit, the one for
    /// currentCategory.
    /// </summary>
    private void MoveSelectionToCategoryButton() {
        buttonCategoryAvatars.activeCategoryFrame.SetActive(false);
        buttonCategoryEffects.activeCategoryFrame.SetActive(false);
        buttonCategorySkins.activeCategoryFrame.SetActive(false);
        buttonCategoryGear.activeCategoryFrame.SetActive(false);
        buttonCategoryTaunts.activeCategoryFrame.SetActive(false);
        buttonCategoryExclusives.activeCategoryFrame.SetActive(false);

        switch (currentCategory) {
            case Category.Avatars: {
                buttonCategoryAvatars.activeCategoryFrame.SetActive(true);
                break;
            }
            case Category.Effects: {
                buttonCategoryEffects.activeCategoryFrame.SetActive(true);
                break;
            }
            case Category.Skins: {
                buttonCategorySkins.activeCategoryFrame.SetActive(true);
                break;
            }
            case Category.Gear: {
                buttonCategoryGear.activeCategoryFrame.SetActive(true);
                break;
            }
            case Category.Taunts: {
                buttonCategoryTaunts.activeCategoryFrame.SetActive(true);
                break;
            }
            case Category.Exclusives: {
                buttonCategoryExclusives.activeCategoryFrame.SetActive(true);
                break;
            }
        }
    }

    /// <summary>
    /// Each category handler only switches currentCategory and rebuilds the grid. The counts from
    /// the last GetTotals are reused.
    /// </summary>
    private void CategorySkins_OnButtonClick(UISelectableWidget button, int arg2) {
        currentCategory = Category.Skins;
        PopulateItemsList();
    }

    private void CategoryGear_OnButtonClick(UISelectableWidget button, int arg2) {
        currentCategory = Category.Gear;
        PopulateItemsList();
    }

    private void CategoryTaunts_OnButtonClick(UISelectableWidget button, int arg2) {
        currentCategory = Category.Taunts;
        PopulateItemsList();
    }

    private void CategoryAvatars_OnButtonClick(UISelectableWidget button, int arg2) {
        currentCategory = Category.Avatars;
        PopulateItemsList();
    }

    private void CategoryEffects_OnButtonClick(UISelectableWidget button, int arg2) {
        currentCategory = Category.Effects;
        PopulateItemsList();
    }

    private void ButtonCategoryExclusives_OnButtonClick(UISelectableWidget arg1, int arg2) {
        currentCategory = Category.Exclusives;
        PopulateItemsList();
    }

    /// <summary>
    /// Write-only. It takes effect at the next PopulateItemsList, for example when Show runs.
    /// </summary>
    public Category CurrentCategory {
        set { currentCategory = value; }
    }

    /// <summary>
    /// For an unlocked item: emoji open the equip dialogue, refresh through its callback and return
    /// early. Other items equip locally, are sent online only if the local equip returns true, and
    /// refresh either way. For a locked item, the matching pinata tab opens; locked mastery-reward
    /// gear does nothing.
    /// </summary>
    private void NewItem_OnButtonClick(UISelectableWidget button, int arg2) {
        StoreItem storeItem = ((StoreItemButton)button).CurrentStoreItem;
        if (Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, storeItem)) {
            if (storeItem is StoreTauntEmoji) {
                GameModeHandler.ActiveMenuController.ShowEquipTauntEmojiDialogue(
                    (StoreTauntEmoji)storeItem, () => { RefreshItems(); });
                return;
            }

            if (Singleton<StoreManager>.Instance.EquipStoreItemLocal(storeItem)) {
                Singleton<OnlineHelper>.Instance.EquipStoreItem(storeItem, null);
            }

            // For updating the gear selections
            RefreshItems();
        } else {
            if (storeItem is StoreGear) {
                if (!Singleton<StoreManager>.Instance.IsMasteryRewardItem(storeItem.storeID)) {
                    _parentView.ShowPinatasTab(Pinata.PinataType2.Effects);
                }
            } else if (storeItem is CharacterColorInfo) {
                _parentView.ShowPinatasTab(Pinata.PinataType2.Visuals);
            } else if (storeItem is StoreKOEffect || storeItem is StoreSuperKnockbackEffect || storeItem is StoreKnockbackFlyEffect) {
                _parentView.ShowPinatasTab(Pinata.PinataType2.Effects);
            } else {
                _parentView.ShowPinatasTab(Pinata.PinataType2.Taunts);
            }
        }
    }

    /// <summary>
    /// Unhooks the handlers that Show added and hides the overlay. Emoji slot 0 is hidden only if
    /// an active menu controller and its emoji manager exist.
    /// </summary>
    public override void Hide(System.Action onHideDelayed) {
        base.Hide(onHideDelayed);
        
        gameObject.SetActive(false);
        showcaseOverlay.gameObject.SetActive(false);

        buttonCategorySkins.OnButtonClick -= CategorySkins_OnButtonClick;
        buttonCategoryGear.OnButtonClick -= CategoryGear_OnButtonClick;
        buttonCategoryTaunts.OnButtonClick -= CategoryTaunts_OnButtonClick;
        buttonCategoryAvatars.OnButtonClick -= CategoryAvatars_OnButtonClick;
        buttonCategoryEffects.OnButtonClick -= CategoryEffects_OnButtonClick;
        buttonCategoryExclusives.OnButtonClick -= ButtonCategoryExclusives_OnButtonClick;

        if (GameModeHandler.ActiveMenuController && GameModeHandler.ActiveMenuController.uiEmojiManager) {
            GameModeHandler.ActiveMenuController.uiEmojiManager.HideEmoji(0);
        }
    }

    private UIScrollView _scrollView;

    /// <summary>
    /// Looks up the enclosing scroll view once. It may be null, and RepositionGrid checks for that.
    /// </summary>
    void Awake() {
        _scrollView = NGUITools.FindInParents<UIScrollView>(gridItems.gameObject);
    }

    /// <summary>
    /// Waits a frame before repositioning and another before resetting the scroll, so the reset
    /// uses the repositioned layout.
    /// </summary>
    protected IEnumerator RepositionGrid() {
        yield return null;
        gridItems.Reposition();
        yield return null;
        if (_scrollView) {
            _scrollView.ResetPosition();
        }
    }

    public enum Category {
        Skins,
        Gear,
        Taunts,
        Avatars,
        Effects,
        Exclusives
    }
}
