/*
 * Drives the store tab where the player browses pinata contents by category and opens or buys
 * pinatas. Show wires the buttons and computes unlocked and total counts with GetTotals.
 * PopulateItemsList then fills the grid for the chosen category and calls RefreshPinata to set the
 * open and buy panels, price label and showcase for that category. The counts from GetTotals feed
 * the progress bar, the category labels and the decision to offer a purchase, so GetTotals must
 * run before PopulateItemsList. Refresh re-darkens owned items and re-evaluates the pinata panels
 * without recomputing those counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StorePinatasSection : TabView
{
    public UIGrid gridItems;
    public StoreItemButton prefabStoreItem;
    public Texture2D textureLootPinataHeroes;
    public Texture2D textureLootPinataVisuals;
    public Texture2D textureLootPinataTaunts;

    public ProgressBarHorseshoeAnimated progressUnlocks;
    public CategoryButton buttonCategoryPinataHeroes;
    public CategoryButton buttonCategoryPinataVisuals;
    public CategoryButton buttonCategoryPinataTaunts;
    public UILabel labelTitle;
    public ShowcaseOverlay showcaseOverlayItemDetails;
    public GameObject itemOwned;

    public ShowcaseOverlay showcaseOverlayPinataDetails;
    public UILabel labelPinataCost;
    public GameObject uiOpenPinata;
    public GameObject uiBuyPinata;
    public UISelectableWidget buttonOpenPinata;
    public GameObject loadingOpenPinata;
    public GameObject labelOpenPinata;
    public UISelectableWidget buttonBuyPinata;
    public GameObject loadingBuyPinata;
    public GameObject labelBuyPinata;
    /// <summary>
    /// Each bubble gets RefreshCount on every Refresh, so its count is re-read whenever this
    /// section refreshes while visible.
    /// </summary>
    public List<UINotificationBubble> notificationBubblesToRefresh;

    private StoreMenuView _parentView;
    /// <summary>
    /// Buttons currently in the grid. PopulateItemsList empties and refills it through the grid
    /// helper, and RefreshItems walks it.
    /// </summary>
    private List<StoreItemButton> allItems = new List<StoreItemButton>();
    /// <summary>
    /// Category whose items fill the grid. It is set to Effects on every Show and changed by the
    /// category buttons.
    /// </summary>
    private Pinata.PinataType2 currentCategory; 

    /// <summary>
    /// Totals and unlocked counts per pinata category, filled by GetTotals. They stay zero until
    /// the first Show.
    /// </summary>
    private int totalEffects;
    private int totalVisuals;
    private int totalTaunts;

    private int unlockedEffects;
    private int unlockedVisuals;
    private int unlockedTaunts;

    /// <summary>
    /// Pinata count for the current category as of the last RefreshPinata. Any count above zero
    /// shows the open-pinata panel.
    /// </summary>
    private int pinatasCount;

    /// <summary>
    /// Found among the grid's parents in Awake and may stay null, which RepositionGrid checks
    /// before use.
    /// </summary>
    private UIScrollView _scrollView;

    public Pinata.PinataType2 CurrentPinataType
    {
        get
        {
            return currentCategory;
        }
    }

    private void Awake()
    {
        _scrollView = NGUITools.FindInParents<UIScrollView>(gridItems.gameObject);
    }

    /// <summary>
    /// Skips all work while hidden. Otherwise it re-darkens owned items, re-evaluates the open and
    /// buy panels for the current category and refreshes the badges. Totals from the last Show are
    /// reused, so category labels and the progress bar are not updated here.
    /// </summary>
    public override void Refresh()
    {
        if (!IsVisible)
            return;

        RefreshItems();
        RefreshPinata(currentCategory);

        foreach (UINotificationBubble bubble in notificationBubblesToRefresh)
            bubble.RefreshCount();
    }

    /// <summary>
    /// Every Show adds the five click handlers and Hide removes them. Two Shows without a Hide
    /// between them would attach each handler twice, so the pair must alternate.
    /// </summary>
    public override void Show()
    {
        _parentView = parentMenuView as StoreMenuView;

        // Both pinata tips start hidden. RefreshPinata turns them on again if the category has
        // pinatas to open or items left to win.
        _parentView.tipOpenPinata.gameObject.SetActive(false);
        _parentView.tipBuyPinata.gameObject.SetActive(false);

        _parentView.uiInputTips.Reposition();


        gameObject.SetActive(true);
        isVisible = true;
        buttonCategoryPinataHeroes.OnButtonClick += CategoryEffects_OnButtonClick;
        buttonCategoryPinataVisuals.OnButtonClick += CategoryVisuals_OnButtonClick;
        buttonCategoryPinataTaunts.OnButtonClick += CategoryTaunts_OnButtonClick;
        buttonBuyPinata.OnButtonClick += ButtonBuyPinata_OnButtonClick;
        buttonOpenPinata.OnButtonClick += ButtonOpenPinata_OnButtonClick;

        // The category resets to Effects on each Show. GetTotals must run before PopulateItemsList
        // because the progress bar and the buy decision read the counts it fills.
        currentCategory = Pinata.PinataType2.Effects;
        GetTotals();

        // The character is hidden and the camera focuses on the pinata point before the grid is
        // filled. RefreshPinata may then show the category's pinata.
        BaseMenuController<MainMenuController>.Instance.characterShowcase.HideCurrentCharacter(false);
        BaseMenuController<MainMenuController>.Instance.characterShowcase.FocusOnTarget(BaseMenuController<MainMenuController>.Instance.characterShowcase.focusPointPinata);

        PopulateItemsList(currentCategory);
    }

    /// <summary>
    /// _parentView is only set in Show, so the tips are touched only if Show ran first. All
    /// overlays and pinata panels are turned off, and the handlers added in Show are removed.
    /// </summary>
    public override void Hide(System.Action onHideDelayed)
    {
        base.Hide(onHideDelayed);

        if (_parentView)
        {
            _parentView.tipOpenPinata.gameObject.SetActive(false);
            _parentView.tipBuyPinata.gameObject.SetActive(false);
            _parentView.uiInputTips.Reposition();
        }


        gameObject.SetActive(false);
        showcaseOverlayItemDetails.gameObject.SetActive(false);

        showcaseOverlayPinataDetails.gameObject.SetActive(false);
        uiBuyPinata.gameObject.SetActive(false);
        uiOpenPinata.gameObject.SetActive(false);

        buttonCategoryPinataHeroes.OnButtonClick -= CategoryEffects_OnButtonClick;
        buttonCategoryPinataVisuals.OnButtonClick -= CategoryVisuals_OnButtonClick;
        buttonCategoryPinataTaunts.OnButtonClick -= CategoryTaunts_OnButtonClick;
        buttonBuyPinata.OnButtonClick -= ButtonBuyPinata_OnButtonClick;
        buttonOpenPinata.OnButtonClick -= ButtonOpenPinata_OnButtonClick;
    }
        
    /// <summary>
    /// Asks the store manager for a total and an unlocked count per store collection and sums them
    /// into the three pinata categories. Effects counts stages, gears and the three effect
    /// collections, Visuals counts character skin colors, and Taunts counts taunts, win poses,
    /// taunt emojis and avatar icons. For example, 10 of 40 stages, 5 of 20 gears and 3 of 10 in
    /// each effect collection give "24/90" on the Effects button.
    /// </summary>
    private void GetTotals()
    {
        PlayerProgressInfo mainPlayerProgress = Singleton<MenuSelections>.Instance.MainPlayerProgress;

        int totalStages;
        int totalColors;

        int unlockedStages = 0;
        int unlockedGears = 0;
        int unlockedColors = 0;

        int total3;
        int total4;
        int total5;
        int total6;
        int total7;

        int unlocked4 = 0;
        int unlocked5 = 0;
        int unlocked6 = 0;
        int unlocked7 = 0;

        int effectsKOTotal;
        int effectsKnockbackFlyTrailsTotal;
        int effectsSuperKnockbackTotal;

        int effectsKOOwned = 0;
        int effectsKnockbackFlyTrailsOwned = 0;
        int effectsSuperKnockbackOwned = 0;

        totalColors = Singleton<StoreManager>.Instance.CalculateTotalCharacterSkinColors(mainPlayerProgress, out unlockedColors, false, true);
        totalStages = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(mainPlayerProgress, StoreManager.STORE.levels, out unlockedStages, true, false, true);
        total3 = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(mainPlayerProgress, StoreManager.STORE.gears, out unlockedGears, false, false, true);

        total5 = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(mainPlayerProgress, StoreManager.STORE.taunts, out unlocked5, false, false, true);
        total6 = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(mainPlayerProgress, StoreManager.STORE.winPoses, out unlocked6, false, false, true);
        total7 = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(mainPlayerProgress, StoreManager.STORE.tauntEmojis, out unlocked7, false, false, true);
        total4 = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(mainPlayerProgress, StoreManager.STORE.avatarIcons, out unlocked4, false, false, true);

        effectsKnockbackFlyTrailsTotal = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(mainPlayerProgress, StoreManager.STORE.effectsKnockbackFlyTrails, out effectsKnockbackFlyTrailsOwned, false, false, true);
        effectsKOTotal = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(mainPlayerProgress, StoreManager.STORE.effectsKO, out effectsKOOwned, false, false, true);
        effectsSuperKnockbackTotal = Singleton<StoreManager>.Instance.CalculateTotalItemsUnlocked(mainPlayerProgress, StoreManager.STORE.effectsSuperKnockback, out effectsSuperKnockbackOwned, false, false, true);

        totalEffects = totalStages + effectsKOTotal + effectsSuperKnockbackTotal + effectsKnockbackFlyTrailsTotal + total3;
        unlockedEffects = unlockedStages + effectsKOOwned + effectsSuperKnockbackOwned + effectsKnockbackFlyTrailsOwned + unlockedGears;

        totalVisuals = totalColors;
        unlockedVisuals = unlockedColors;

        totalTaunts = total5 + total6 + total7 + total4;
        unlockedTaunts = unlocked5 + unlocked6 + unlocked7 + unlocked4;

        buttonCategoryPinataHeroes.labelTotalUnlocks.text = unlockedEffects + "/" + totalEffects;
        buttonCategoryPinataVisuals.labelTotalUnlocks.text = unlockedVisuals + "/" + totalVisuals;
        buttonCategoryPinataTaunts.labelTotalUnlocks.text = unlockedTaunts + "/" + totalTaunts;
    }

    /// <summary>
    /// Mirrors the active view's current selection for the main player onto this button's
    /// highlight: active when the button is the selected object, inactive otherwise.
    /// </summary>
    void RefreshButtonSelectedState(UISelectableWidget button)
    {
        if (GameModeHandler.ActiveMenuController.GetActiveView().GetSelectedObject(BaseMenuView.mainPlayerIndex, 0) == button)
            button.SetSelectionActive(BaseMenuView.mainPlayerIndex, true);
        else
            button.SetSelectionActive(BaseMenuView.mainPlayerIndex, false);
    }

    /// <summary>
    /// Does nothing when there is no main menu controller or active view. Otherwise it sets the
    /// open panel from the pinata count, then the price, overlay text and buy panel from the
    /// category. The buy panel and showcase pinata appear only while the category still has locked
    /// items, so a fully collected category offers no purchase.
    /// </summary>
    void RefreshPinata(Pinata.PinataType2 type)
    {
        if (!BaseMenuController<MainMenuController>.Instance)
            return;

        BaseMenuView activeView = BaseMenuController<MainMenuController>.Instance.GetActiveView();

        if (!activeView)
            return;

        string displayName = Pinata.DisplayName(type);

        pinatasCount = Singleton<StoreManager>.Instance.GetPinataCount(type);

        if (pinatasCount > 0)
        {
            uiOpenPinata.gameObject.SetActive(true);

            if (_parentView && _parentView.tipOpenPinata)
            {
                _parentView.tipOpenPinata.gameObject.SetActive(true);
                _parentView.uiInputTips.Reposition();
            }
        }
        else
        {
            // Moving the selection to the buy button before the open panel is hidden keeps the
            // player's selection off a widget that is about to disappear.
            if (activeView.GetSelectedObject(BaseMenuView.mainPlayerIndex, 0) == buttonOpenPinata)
                activeView.SetSelectedObject(BaseMenuView.mainPlayerIndex, buttonBuyPinata, false);

            uiOpenPinata.gameObject.SetActive(false);

            if (_parentView && _parentView.tipOpenPinata)
            {
                _parentView.tipOpenPinata.gameObject.SetActive(false);
                _parentView.uiInputTips.Reposition();
            }
        }

        bool showBuyPinata = true;
        switch (type)
        {

            case Pinata.PinataType2.Effects:

                // Doubled braces escape string.Format, so the label reads a literal "{C}" followed
                // by the fixed amount. Each case pairs its category's amount, contents text and
                // unlocked-versus-total check.
                labelPinataCost.text = string.Format("{{C}} {0}", 4300);

                showcaseOverlayPinataDetails.Show(displayName, Localization.Get("PINATA_EFFECTS_CONTENTS", true), showcaseOverlayPinataDetails.defaultColor, pinatasCount);
                showBuyPinata = unlockedEffects < totalEffects;

                break;
            case Pinata.PinataType2.Taunts:

                labelPinataCost.text = string.Format("{{C}} {0}", 1200);

                showcaseOverlayPinataDetails.Show(displayName, Localization.Get("PINATA_TAUNTS_CONTENTS", true), showcaseOverlayPinataDetails.defaultColor, pinatasCount);
                showBuyPinata = unlockedTaunts < totalTaunts;
                break;

            // Any type other than Effects and Taunts, including Visuals, takes this branch.
            default:

                labelPinataCost.text = string.Format("{{C}} {0}", 3500);

                showcaseOverlayPinataDetails.Show(displayName, Localization.Get("PINATA_VISUALS_CONTENTS", true), showcaseOverlayPinataDetails.defaultColor, pinatasCount);
                showBuyPinata = unlockedVisuals < totalVisuals;

                break;
        }

        if (showBuyPinata)
        {
            if (_parentView)
            {
                _parentView.tipBuyPinata.gameObject.SetActive(true);
                _parentView.uiInputTips.Reposition();
            }

            uiBuyPinata.gameObject.SetActive(true);

            BaseMenuController<MainMenuController>.Instance.characterShowcase.ShowPinata(type);
        }
        else
        {
            // With nothing left to win, the showcase character is hidden instead of showing the
            // category's pinata.
            BaseMenuController<MainMenuController>.Instance.characterShowcase.HideCurrentCharacter(false);

            if (_parentView)
            {
                _parentView.tipBuyPinata.gameObject.SetActive(false);
                _parentView.uiInputTips.Reposition();
            }

            uiBuyPinata.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Re-applies the owned darkening to every grid button for its current item. Items unlocked
    /// since the grid was built turn dark without a rebuild.
    /// </summary>
    void RefreshItems()
    {
        foreach (StoreItemButton sibItem in allItems)
        {
            sibItem.ShowDarkerIfOwned(sibItem.CurrentStoreItem, string.Empty);
        }
    }

    /// <summary>
    /// Only toggles the frames and does not change selection. All three frames go off, then the one
    /// matching currentCategory comes back on.
    /// </summary>
    void MoveSelectionToCategoryButton()
    {
        buttonCategoryPinataHeroes.activeCategoryFrame.SetActive(false);
        buttonCategoryPinataVisuals.activeCategoryFrame.SetActive(false);
        buttonCategoryPinataTaunts.activeCategoryFrame.SetActive(false);

        switch (currentCategory)
        {
            case Pinata.PinataType2.Effects:

                buttonCategoryPinataHeroes.activeCategoryFrame.SetActive(true);

                break;

            case Pinata.PinataType2.Visuals:

                buttonCategoryPinataVisuals.activeCategoryFrame.SetActive(true);

                break;
            case Pinata.PinataType2.Taunts:

                buttonCategoryPinataTaunts.activeCategoryFrame.SetActive(true);

                break;
        }
    }

    /// <summary>
    /// Runs as a coroutine. It waits a frame before laying out the grid and another before
    /// resetting the scroll view, so the scroll position is reset against the new layout.
    /// </summary>
    protected IEnumerator RepositionGrid()
    {
        yield return null;
        gridItems.Reposition();
        yield return null;
        if (_scrollView)
            _scrollView.ResetPosition();
    }

    /// <summary>
    /// Rebuilds the grid for one category. ClearGridList receives the same two handlers that
    /// AddCollectionToGrid attaches, then the title, progress bar and items are set per category
    /// and the category button is selected. RefreshPinata runs before the navigation links because
    /// it decides whether the open and buy buttons are active. Only active buttons get links: left
    /// to the category button, right to the first grid item, or null when the grid is empty.
    /// </summary>
    public void PopulateItemsList(Pinata.PinataType2 categoryToShow, StoreItem storeItemToHighlight = null)
    {
        currentCategory = categoryToShow;

        UIGridListsWithPrefabsHelper.ClearGridList(gridItems, ref allItems, NewItem_OnButtonClick, NewItem_OnSelectionChanged);

        StoreItemButton firstSelectableItem = null;
        CategoryButton buttonToHighlight = null;

        switch (categoryToShow)
        {
            case Pinata.PinataType2.Effects:

                buttonToHighlight = buttonCategoryPinataHeroes;
                labelTitle.text = Localization.Get("PINATA_EFFECTS", true);

                // Progress is unlocked over total as a float, so 12 of 48 gives 0.25. The cast
                // avoids integer division, which would give 0.
                progressUnlocks.Show(unlockedEffects, unlockedEffects / (float)totalEffects, 0.2f, totalEffects);

                // Only the stage collection is checked against mastery rewards, and any mastery
                // reward is left out of the grid.
                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.levels, ref firstSelectableItem, true);
                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.gears, ref firstSelectableItem);
                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.effectsKO, ref firstSelectableItem);
                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.effectsKnockbackFlyTrails, ref firstSelectableItem);
                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.effectsSuperKnockback, ref firstSelectableItem);

                SetSelectedWidget(buttonCategoryPinataHeroes);

                break;

            case Pinata.PinataType2.Visuals:


                buttonToHighlight = buttonCategoryPinataVisuals;
                labelTitle.text = Localization.Get("PINATA_VISUALS", true);

                progressUnlocks.Show(unlockedVisuals, unlockedVisuals / (float)totalVisuals, 0.2f, totalVisuals);

                // Visual items come from each character's color variations. Placeholder characters
                // and those hidden in the store add nothing.
                foreach (HeroInfo characterVariation in EntryPoint.GLOBAL_CONFIG.store.characters)
                {
                    if (characterVariation.placeholder || characterVariation.HiddenInStore)
                        continue;

                    AddCollectionToGrid(characterVariation.colorVariations, ref firstSelectableItem);
                }

                SetSelectedWidget(buttonCategoryPinataVisuals);

                break;

            case Pinata.PinataType2.Taunts:

                buttonToHighlight = buttonCategoryPinataTaunts;
                labelTitle.text = Localization.Get("PINATA_TAUNTS", true);

                progressUnlocks.Show(unlockedTaunts, unlockedTaunts / (float)totalTaunts, 0.2f, totalTaunts);

                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.taunts, ref firstSelectableItem);
                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.winPoses, ref firstSelectableItem);
                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.tauntEmojis, ref firstSelectableItem);
                AddCollectionToGrid(EntryPoint.GLOBAL_CONFIG.store.avatarIcons, ref firstSelectableItem);

                SetSelectedWidget(buttonCategoryPinataTaunts);

                break;
        }

        RefreshPinata(currentCategory);

        MoveSelectionToCategoryButton();

        GameObject[] goLeft = null;
        GameObject[] goRight = null;

        if (buttonToHighlight)
            goLeft = new GameObject[] { buttonToHighlight.gameObject };

        if (firstSelectableItem)
            goRight = new GameObject[] { firstSelectableItem.gameObject };

        // activeInHierarchy is read after RefreshPinata, so a panel that RefreshPinata just hid
        // gets no navigation update.
        if (buttonOpenPinata.gameObject.activeInHierarchy)
        {
            UINavigation nav = buttonOpenPinata.gameObject.GetComponent<UINavigation>();

            if (nav)
            {
                nav.left = goLeft;
                nav.right = goRight;
            }
        }

        if (buttonBuyPinata.gameObject.activeInHierarchy)
        {
            UINavigation nav = buttonBuyPinata.gameObject.GetComponent<UINavigation>();

            if (nav)
            {
                nav.left = goLeft;
                nav.right = goRight;
            }
        }

        StartCoroutine(RepositionGrid());
    }

    /// <summary>
    /// Adds a button for each item that is not unlocked by default, not a placeholder, not hidden
    /// and not exclusive, and also not a mastery reward when checkExclusiveItems is true. Each new
    /// button gets the selection and click handlers and is darkened if owned. Because selectedItem
    /// is passed by ref across calls, the first button created in the whole category fills it, and
    /// PopulateItemsList uses it as the right-hand navigation target.
    /// </summary>
    void AddCollectionToGrid(StoreItem[] collection, ref StoreItemButton selectedItem, bool checkExclusiveItems = false)
    {
        foreach (StoreItem item in collection)
        {
            bool canShow = true;

            if (item.unlockedByDefault || item.placeholder || item.HiddenInStore)
                canShow = false;

            if (checkExclusiveItems && Singleton<StoreManager>.Instance.IsMasteryRewardItem(item.storeID))
                canShow = false;

            if (item.exclusiveItem)
                canShow = false;

            if (canShow)
            {
                StoreItemButton newItem = UIGridListsWithPrefabsHelper.CreateListItem(gridItems, prefabStoreItem, ref allItems);

                // When CreateListItem returns nothing, that item is skipped and no handlers are
                // attached.
                if (newItem)
                {
                    newItem.OnButtonClick += NewItem_OnButtonClick;
                    newItem.OnSelectionChanged += NewItem_OnSelectionChanged;
                    newItem.ShowDarkerIfOwned(item, string.Empty);

                    if (selectedItem == null)
                        selectedItem = newItem;

                    if (selectedItem == item)
                        selectedItem = newItem;
                }
            }
        }
    }

    /// <summary>
    /// Acts only when a button gains selection. Owned items show their name in rarity color with
    /// the owned marker. Locked items instead name the pinata to look in, chosen by type: stages
    /// and the three effect types point to Effects, character colors to Visuals, and every other
    /// type to Taunts. The input tip is then cleared.
    /// </summary>
    void NewItem_OnSelectionChanged(UISelectableWidget button, OnPlayerSelectArgs playerSelectArgs)
    {
        if (playerSelectArgs.selected)
        {
            StoreItem item = ((StoreItemButton)button).CurrentStoreItem;

            if (Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, item))
            {
                showcaseOverlayItemDetails.Show(Localization.Get(item.displayName, true), string.Empty, StoreManager.RarityColor[item.itemRarity], 0);
                itemOwned.SetActive(true);
            }
            else
            {
                itemOwned.SetActive(false);

                if (item is StageInfo || item is StoreKOEffect || item is StoreSuperKnockbackEffect || item is StoreKnockbackFlyEffect)
                {
                    showcaseOverlayItemDetails.Show(Localization.Get(item.displayName, true), string.Format(Localization.Get("UNLOCK_IN_X_PINATA", true), Pinata.DisplayName(Pinata.PinataType2.Effects)), StoreManager.RarityColor[item.itemRarity], 0);
                }
                else if (item is CharacterColorInfo)
                {
                    showcaseOverlayItemDetails.Show(Localization.Get(item.displayName, true), string.Format(Localization.Get("UNLOCK_IN_X_PINATA", true), Pinata.DisplayName(Pinata.PinataType2.Visuals)), StoreManager.RarityColor[item.itemRarity], 0);
                }
                else
                {
                    showcaseOverlayItemDetails.Show(Localization.Get(item.displayName, true), string.Format(Localization.Get("UNLOCK_IN_X_PINATA", true), Pinata.DisplayName(Pinata.PinataType2.Taunts)), StoreManager.RarityColor[item.itemRarity], 0);
                }
            }

            _parentView.UpdateInputTip(string.Empty);
        }
    }

    /// <summary>
    /// Opening is left to the parent store view; nothing happens if Show never set it.
    /// </summary>
    void ButtonOpenPinata_OnButtonClick(UISelectableWidget arg1, int arg2)
    {
        if (_parentView)
            _parentView.OpenPinata();
    }

    /// <summary>
    /// Hands the current category to the parent's purchase confirmation, with Refresh as its
    /// callback.
    /// </summary>
    void ButtonBuyPinata_OnButtonClick(UISelectableWidget arg1, int arg2)
    {
        if (_parentView)
            _parentView.ShowConfirmPurchasePinata(currentCategory, () => Refresh());
    }

    /// <summary>
    /// Rebuilds the grid only when the category actually changes, so clicking the active category
    /// keeps the grid and its scroll. Either way, selection jumps to the open button when that
    /// button is active. The Visuals and Taunts handlers below follow the same pattern.
    /// </summary>
    void CategoryEffects_OnButtonClick(UISelectableWidget button, int arg2)
    {
        if (currentCategory != Pinata.PinataType2.Effects)
        {
            currentCategory = Pinata.PinataType2.Effects;
            PopulateItemsList(currentCategory);
        }

        if (buttonOpenPinata.gameObject.activeInHierarchy)
            SetSelectedWidget(buttonOpenPinata);
    }

    void CategoryVisuals_OnButtonClick(UISelectableWidget button, int arg2)
    {
        if (currentCategory != Pinata.PinataType2.Visuals)
        {
            currentCategory = Pinata.PinataType2.Visuals;
            PopulateItemsList(currentCategory);
        }

        if (buttonOpenPinata.gameObject.activeInHierarchy)
            SetSelectedWidget(buttonOpenPinata);
    }

    void CategoryTaunts_OnButtonClick(UISelectableWidget button, int arg2)
    {
        if (currentCategory != Pinata.PinataType2.Taunts)
        {
            currentCategory = Pinata.PinataType2.Taunts;
            PopulateItemsList(currentCategory);
        }

        if (buttonOpenPinata.gameObject.activeInHierarchy)
            SetSelectedWidget(buttonOpenPinata);
    }

    /// <summary>
    /// Owned taunt emojis go through an equip dialogue that calls Refresh afterwards. Other owned
    /// items are equipped locally in the Left emoji position, the online equip is sent only if the
    /// local equip reports success, and Refresh runs either way. Clicking a locked item plays a
    /// pinata hit on the showcase and highlights the pinata overlay.
    /// </summary>
    void NewItem_OnButtonClick(UISelectableWidget button, int arg2)
    {
        StoreItem item = ((StoreItemButton)button).CurrentStoreItem;
        if (Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, item))
        {
            if (item is StoreTauntEmoji)
            {
                GameModeHandler.ActiveMenuController.ShowEquipTauntEmojiDialogue((StoreTauntEmoji)item, () => Refresh());
            }

			else
			{
				if(Singleton<StoreManager>.Instance.EquipStoreItemLocal(item, StoreTauntEmoji.EmojiPosition.Left))
				{
					Singleton<OnlineHelper>.Instance.EquipStoreItem(item, null, StoreTauntEmoji.EmojiPosition.Left);
				}
                Refresh();
			}
        }
        else
        {
            BaseMenuController<MainMenuController>.Instance.characterShowcase.HitPinata();
            showcaseOverlayPinataDetails.Highlight();
        }
    }
}
