/*
 * Runs the store screen's purchase flows for brawlers and pinatas and the opening of pinatas, on
 * top of the tabbed menu base. Purchases go from a button press or a section call to a
 * confirmation dialog, then to ConfirmBuyBrawler or ConfirmBuyPinata, which charge through
 * StoreManager when local progress is on, or through OnlineHelper otherwise, and finally to an
 * unlocked or error dialog. Two busy flags, one for brawler unlocks and one for pinatas, make new
 * requests return early while a flow is still running. The pinata label-or-spinner UI is switched
 * through UpdateUIBuyPinata and UpdateUIOpenPinata, and only when the open tab is the pinata
 * section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

public class StoreMenuView : TabbedMenuView
{
    #region  Members

    /// <summary>
    /// Input tip whose label UpdateInputTip rewrites; it is shown for any non-empty text and hidden
    /// for empty text.
    /// </summary>
    public UIInputMappingEntry tipUnlockItem;
    /// <summary>
    /// Hidden in Initialize; the Toggle button opens a pinata only while this tip is active.
    /// </summary>
    public UIInputMappingEntry tipOpenPinata;
    /// <summary>
    /// The Toggle2 button starts a pinata purchase only while this tip is active.
    /// </summary>
    public UIInputMappingEntry tipBuyPinata;


    // store sections
    public StoreHeroesSection sectionHeroes;
    public StoreItemsSection sectionItems;
    public StorePinatasSection sectionPinatas;

    // Confirmation prefabs and logic control
    public ConfirmPurchaseLootBox confirmPurchaseLootBox;
    public ConfirmPurchaseBrawler confirmPurchaseBrawler;

    /// <summary>
    /// True from the moment the brawler confirmation opens until that dialog is dismissed or a
    /// purchase result is handled; while it is true, ShowConfirmPurchaseBrawler returns at once.
    /// </summary>
    private bool _updatingBrawlersUnlock;
    /// <summary>
    /// True while a pinata is being bought or opened; it also drives the spinner UI, and it blocks
    /// ShowConfirmPurchasePinata and OpenPinata.
    /// </summary>
    private bool _updatingPinata;

    #endregion

    #region  Initialization

    protected override void Initialize()
    {
        base.Initialize(); 
        // The open tip starts hidden, and Reposition then lays out the tips that remain visible.
        this.tipOpenPinata.gameObject.SetActive(false);
        // reposition ui inputs not to overlap
        uiInputTips.Reposition();
    }

    /// <summary>
    /// Effects maps to the section's textureLootPinataHeroes and Taunts to the taunts texture, and
    /// every other type falls to the visuals texture.
    /// </summary>
    public Texture2D PinataLargeTexture(Pinata.PinataType2 pinataType)
    {
        switch (pinataType)
        {
        case Pinata.PinataType2.Effects:
            return sectionPinatas.textureLootPinataHeroes;
        case Pinata.PinataType2.Taunts:
            return sectionPinatas.textureLootPinataTaunts;
        default:
            return sectionPinatas.textureLootPinataVisuals;
        }
    }

    /// <summary>
    /// Builds the cost label shown in the dialog; for example, Taunts gives costInCoins 1200 and
    /// the text "{C} 1200". Unlike the brawler path, this method never sets _updatingPinata, so the
    /// flag is only raised once ConfirmBuyPinata actually starts a purchase.
    /// </summary>
    public void ShowConfirmPurchasePinata(Pinata.PinataType2 pinataType, System.Action callbackPopupsDismissed)
    {
        if (this._updatingPinata) return;
        int costInCoins = 0;
        string costText = string.Empty;
        switch (pinataType)
        {
        case Pinata.PinataType2.Effects:
            costInCoins = 4300;
            costText = "{C} " + costInCoins;
            break;
        case Pinata.PinataType2.Taunts:
            costInCoins = 1200;
            costText = "{C} " + costInCoins;
            break;
        default:
            costInCoins = 3500;
            costText = "{C} " + costInCoins;
            break;
        }
        this.confirmPurchaseLootBox.Setup(pinataType, Pinata.DisplayName(pinataType), costText, this.PinataLargeTexture(pinataType), this.ConfirmBuyPinata, callbackPopupsDismissed);
        BaseMenuController<MainMenuController>.Instance.OpenDialogWindow(this.confirmPurchaseLootBox);
    }

    /// <summary>
    /// The flag is raised after the dialog opens, and the dismiss callback lowers it before passing
    /// on to the caller's callback, so a second request made while the dialog is up returns early.
    /// </summary>
    public void ShowConfirmPurchaseBrawler(HeroInfo brawlerCharacter, System.Action callbackPopupsDismissed)
    {
        if (this._updatingBrawlersUnlock) return;
        this.confirmPurchaseBrawler.Setup(brawlerCharacter, this.ConfirmBuyBrawler, () =>
        {
            _updatingBrawlersUnlock = false;
            callbackPopupsDismissed.InvokeSafe();
        });
        BaseMenuController<MainMenuController>.Instance.OpenDialogWindow(this.confirmPurchaseBrawler);
        _updatingBrawlersUnlock = true;
    }

    /// <summary>
    /// Runs when the brawler dialog is confirmed. It leaves the current view first, and each branch
    /// below then shows its own result dialog. With local progress the purchase is settled by
    /// StoreManager at once; otherwise the gem balance is checked here on the client before the
    /// server call, so with 35 gems against the cost of 40 no request is sent and only
    /// NOT_ENOUGH_GEMS is shown.
    /// </summary>
    private void ConfirmBuyBrawler(ConfirmPurchaseBrawler dialog)
    {
        GameModeHandler.ActiveMenuController.PreviousView();
        if (GameplayController.DEBUG.UseLocalPlayerProgress)
        {
            if (StoreManager.Instance.PurchaseBrawlerLocal(dialog.heroInfoToUnlock))
            {
                // The busy flag is cleared only when the unlocked dialog closes, and the heroes
                // section is refreshed only if it is still shown, so that it redraws its owned
                // state.
                GameModeHandler.ActiveMenuController.ShowItemUnlockedDialog(dialog.heroInfoToUnlock, () =>
                {
                    this._updatingBrawlersUnlock = false;
                    if (this.sectionHeroes.gameObject.activeInHierarchy) this.sectionHeroes.Refresh();
                });
            }
        }
        else 
        {
            int costInGems = 40; // hardcode to match the webservice
            if (StoreManager.Instance.GetGems() >= costInGems)
            {
                OnlineHelper.Instance.BuyCharacterVariant(dialog.heroInfoToUnlock.storeID, (success) =>
                {
                    if (success)
                    {
                        GameModeHandler.ActiveMenuController.ShowItemUnlockedDialog(dialog.heroInfoToUnlock, () =>
                        {
                            this._updatingBrawlersUnlock = false;
                            if (this.sectionHeroes.gameObject.activeInHierarchy) this.sectionHeroes.Refresh();
                        });
                    }
                    else 
                    {
                        // On a server failure the flag is cleared at once, and closing the error
                        // dialog reloads the main menu.
                        this._updatingBrawlersUnlock = false;
                        GameModeHandler.ActiveMenuController.ShowMessageDialog(Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR"), false, () => 
                        {
                            EntryPoint.Instance.LoadMainMenu();
                        } );
                    }
                });
            }
            else 
            {
                BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(Localization.Get("NOT_ENOUGH_GEMS"), true);
            }            
        }
    }

    /// <summary>
    /// Confirms a pinata purchase by the same two routes as brawlers. In the online route, the coin
    /// check comes before the gem check. For example, 1000 coins against the Taunts price of 1200
    /// shows NOT_ENOUGH_COINS and makes no server call. Because costInGems is 0, the gem check
    /// passes for any balance that is not negative.
    /// </summary>
    private void ConfirmBuyPinata(ConfirmPurchaseLootBox dialog)
    {
        GameModeHandler.ActiveMenuController.PreviousView();
        if (GameplayController.DEBUG.UseLocalPlayerProgress)
        {
            if (StoreManager.Instance.PurchasePinataLocal(dialog.pinataType))
            {
                // The flag and the spinner are raised only after a local purchase succeeds, and
                // both are lowered when the unlocked dialog closes.
                this._updatingPinata = true;
                this.UpdateUIBuyPinata(this._updatingPinata);
                GameModeHandler.ActiveMenuController.ShowItemUnlockedDialog(dialog.pinataType, () =>
                {
                    this._updatingPinata = false;
                    this.UpdateUIBuyPinata(this._updatingPinata);
                    if (this.sectionPinatas.gameObject.activeInHierarchy) this.sectionPinatas.Refresh();
                }, true);
                
            }
        }
        else 
        {
            int costInGems = 0; // hardcode to match the webservice
            int costInCoins = 0;
            // A type with no case here leaves costInCoins at 0, so its coin check passes for any
            // balance that is not negative.
            switch (dialog.pinataType)
            {
            case Pinata.PinataType2.Effects:
                costInCoins = 4300;
                break;
            case Pinata.PinataType2.Taunts:
                costInCoins = 1200;
                break;
            case Pinata.PinataType2.Visuals:
                costInCoins = 3500;
                break;
            }
            if (StoreManager.Instance.GetCoins() >= costInCoins)
            {
                if (StoreManager.Instance.GetGems() >= costInGems)
                {
                    // The spinner is shown before the request goes out; each callback branch then
                    // lowers the flag and restores the label.
                    this._updatingPinata = true;
                    this.UpdateUIBuyPinata(this._updatingPinata);
                    OnlineHelper.Instance.BuyPinata(dialog.pinataType, (success) =>
                    {
                        if (success)
                        {
                            GameModeHandler.ActiveMenuController.ShowItemUnlockedDialog(dialog.pinataType, () =>
                            {
                                this._updatingPinata = false;
                                this.UpdateUIBuyPinata(this._updatingPinata);
                                if (this.sectionPinatas.gameObject.activeInHierarchy) this.sectionPinatas.Refresh();
                            }, true);
                        }
                        else 
                        {
                            this._updatingPinata = false;
                            this.UpdateUIBuyPinata(this._updatingPinata);
                            GameModeHandler.ActiveMenuController.ShowMessageDialog(Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR"), false, () => 
                            {
                                EntryPoint.Instance.LoadMainMenu();
                            } );
                        }
                    });
                }
                else 
                {
                    BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(Localization.Get("NOT_ENOUGH_GEMS"), true);
                }            
            }
            else 
            {
                BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(Localization.Get("NOT_ENOUGH_COINS"), true);
            }
        }
    }

    /// <summary>
    /// An empty argument, which is also the default, hides the tip and clears its label; any other
    /// text shows the tip with that text. Both branches call Reposition so the visible tips do not
    /// overlap.
    /// </summary>
    public void UpdateInputTip(string newDisplayText = "")
    {
        if (newDisplayText != string.Empty)
        {
            this.tipUnlockItem.gameObject.SetActive(true);
            this.tipUnlockItem.labelInputName.text = newDisplayText;
            uiInputTips.Reposition();
        }
        else
        {
            this.tipUnlockItem.gameObject.SetActive(false);
            this.tipUnlockItem.labelInputName.text = newDisplayText;
            uiInputTips.Reposition();
        }
    }

    #endregion

    #region  Show and hide menu

    /// <summary>
    /// Shows the player profile together with the store. When online features are hidden, the tab
    /// button at index 4 is switched off.
    /// </summary>
    public override void Show(bool fromHistory)
    {
        base.Show(fromHistory);
        UIPlayerProfile.Instance.SetVisible(true);
        if (GameplayController.DEBUG.hideOnlineFeatures)
        {
            this.tabButtons[4].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// On leaving the store, the profile is hidden and player progress is reloaded from the server.
    /// The character showcase is hidden only when both the menu controller and its showcase exist,
    /// since either may be absent at this point.
    /// </summary>
    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);
        UIPlayerProfile.Instance.SetVisible(false);
        if (OnlineHelper.Instance)
        {
            OnlineHelper.Instance.ReloadPlayerProgressFromServer();
        }
        if (BaseMenuController<MainMenuController>.Instance != null && BaseMenuController<MainMenuController>.Instance.characterShowcase != null)
        {
            BaseMenuController<MainMenuController>.Instance.characterShowcase.HideShowcase();
        }
    }

    #endregion

    #region  Input menu logic

    /// <summary>
    /// Does nothing while another pinata action is running. When this view is active, the break
    /// animation plays first through BreakAndOpenPinata; otherwise the pinata opens at once. In
    /// both cases the coroutine is hosted on StoreManager, because Unity cannot start a coroutine
    /// on an inactive GameObject.
    /// </summary>
    public void OpenPinata()
    {
        if (this._updatingPinata) return;
        if (this.gameObject.activeInHierarchy)
        {
            StoreManager.Instance.StartCoroutine(this.BreakAndOpenPinata());
        }
        else
        {
            this._updatingPinata = true;
            this.UpdateUIOpenPinata(this._updatingPinata);
            StoreManager.Instance.StartCoroutine(StoreManager.Instance.OpenPinata(this.sectionPinatas.CurrentPinataType, () =>
            {
                this._updatingPinata = false;
                this.UpdateUIOpenPinata(this._updatingPinata);
                this.sectionPinatas.Refresh();
            }));
        }
    }

    /// <summary>
    /// Sets the busy state before the break animation starts, then waits one second so the
    /// animation can play before StoreManager opens the pinata. The completion callback clears the
    /// flag, restores the label and refreshes the pinata section.
    /// </summary>
    private IEnumerator BreakAndOpenPinata()
    {
        this._updatingPinata = true;
        this.UpdateUIOpenPinata(this._updatingPinata);   
        BaseMenuController<MainMenuController>.Instance.characterShowcase.BreakPinata();
        yield return new WaitForSeconds(1f);
        StoreManager.Instance.StartCoroutine(StoreManager.Instance.OpenPinata(this.sectionPinatas.CurrentPinataType, () =>
        {
            this._updatingPinata = false;
            this.UpdateUIOpenPinata(this._updatingPinata);
            this.sectionPinatas.Refresh();
        }));
    }

    // handle navigation and input menu logic inputs
    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        // Input is ignored unless this view is the active one, so presses meant for a dialog
        // opened on top of it do not reach the store.
        if (GameModeHandler.ActiveMenuController.GetActiveView() != this)
        {
            return;
        }

        // handle menu system button navigation
        if (playerIndex == mainPlayerIndex)
        {
            // Only the main player can switch tabs or act on pinatas; input from other players,
            // and any other button, goes to the base handler.
            switch (btn)
            {
            case MenuInputButton.SwitchLeft:
                PreviousTab();
                break;
            case MenuInputButton.SwitchRight:
                NextTab();
                break;           
            case MenuInputButton.Toggle:
                if (this.tipOpenPinata.gameObject.activeSelf)
                {
                    this.OpenPinata();
                }
                break;
            case MenuInputButton.Toggle2:
                if (this.tipBuyPinata.gameObject.activeSelf)
                {
                    this.ShowConfirmPurchasePinata(this.sectionPinatas.CurrentPinataType, () =>
                    {
                        this.sectionPinatas.Refresh();
                    });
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

    #endregion

    #region  Switch tab menu logic

    /// <summary>
    /// Positions of the heroes, items and pinatas tabs in the tab list used by JumpToTabIndex and
    /// GetOpenTabIndex.
    /// </summary>
    static int INDEX_TAB_HEROES = 1;
    static int INDEX_TAB_ITEMS = 2;
    static int INDEX_TAB_PINATAS = 3;

    #endregion

    #region  Switch tab menu logic

    /// <summary>
    /// The item to highlight is assigned before the jump to the heroes tab.
    /// </summary>
    public void ShowHeroesTab(StoreItem storeItem)
    {
        this.sectionHeroes.StoreItemToHighlight = storeItem;
        JumpToTabIndex(INDEX_TAB_HEROES);
    }

    /// <summary>
    /// Picks the items category from the runtime type of storeItem. Taunts, win poses and taunt
    /// emojis all map to Taunts, and the three effect types map to Effects. A type that matches
    /// none of these leaves CurrentCategory unchanged, and a null storeItem also matches none.
    /// </summary>
    public void ShowItemsTab(StoreItem storeItem)
    {
        this.sectionItems.StoreItemToHighlight = storeItem;
        if (storeItem is CharacterColorInfo)
        {
            this.sectionItems.CurrentCategory = StoreItemsSection.Category.Skins;
        }
        else if (storeItem is StoreGear)
        {
            this.sectionItems.CurrentCategory = StoreItemsSection.Category.Gear;
        }   
        else if (storeItem is StoreTaunt)
        {
            this.sectionItems.CurrentCategory = StoreItemsSection.Category.Taunts;
        }
        else if (storeItem is StoreWinPose)
        {
            this.sectionItems.CurrentCategory = StoreItemsSection.Category.Taunts;
        }
        else if (storeItem is StoreTauntEmoji)
        {
            this.sectionItems.CurrentCategory = StoreItemsSection.Category.Taunts;
        }
        else if (storeItem is StorePlayerAvatarIcon)
        {
            this.sectionItems.CurrentCategory = StoreItemsSection.Category.Avatars;
        }
        else if (storeItem is StoreKnockbackFlyEffect)
        {
            this.sectionItems.CurrentCategory = StoreItemsSection.Category.Effects;
        }
        else if (storeItem is StoreKOEffect)
        {
            this.sectionItems.CurrentCategory = StoreItemsSection.Category.Effects;
        }
        else if (storeItem is StoreSuperKnockbackEffect)
        {
            this.sectionItems.CurrentCategory = StoreItemsSection.Category.Effects;
        }
        JumpToTabIndex(INDEX_TAB_ITEMS);
    }

    /// <summary>
    /// True only when the open tab is at INDEX_TAB_PINATAS, which is 3.
    /// </summary>
    public bool ShowingPinataSection()
    {
        int openTabIndex = GetOpenTabIndex();
        if (openTabIndex == INDEX_TAB_PINATAS)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The section is filled with the requested pinata type after the jump, passing null as the
    /// second argument.
    /// </summary>
    public void ShowPinatasTab(Pinata.PinataType2 pinataType)
    {
        JumpToTabIndex(INDEX_TAB_PINATAS);
        this.sectionPinatas.PopulateItemsList(pinataType, null);
    }

    /// <summary>
    /// The "as" cast gives null when the open tab is not the pinata section, so the label and
    /// spinner change only while that section and its buy button are on screen. The label is shown
    /// exactly when the spinner is hidden.
    /// </summary>
    private void UpdateUIBuyPinata(bool isLoading)
    {
        int tabIndex = GetOpenTabIndex();
        StorePinatasSection storePinatasSection = this.tabs[tabIndex] as StorePinatasSection;
        if (storePinatasSection && storePinatasSection.gameObject.activeInHierarchy && storePinatasSection.buttonBuyPinata.gameObject.activeInHierarchy)
        {
            storePinatasSection.labelBuyPinata.SetActive(!isLoading);
            storePinatasSection.loadingBuyPinata.SetActive(isLoading);
        }
    }

    private void UpdateUIOpenPinata(bool isLoading)
    {
        int tabIndex = GetOpenTabIndex();
        // The bounds check skips the update when no tab is open, which is index -1, or when the
        // index lies past the end of the tab list, before the tab is cast and its open button's
        // label and spinner are swapped.
        if (tabIndex > -1 && tabIndex < this.tabs.Length)
        {
            StorePinatasSection storePinatasSection = this.tabs[tabIndex] as StorePinatasSection;
            if (storePinatasSection && storePinatasSection.gameObject.activeInHierarchy && storePinatasSection.buttonOpenPinata.gameObject.activeInHierarchy)
            {
                storePinatasSection.labelOpenPinata.SetActive(!isLoading);
                storePinatasSection.loadingOpenPinata.SetActive(isLoading);
            }
        }
    }
    #endregion
}
