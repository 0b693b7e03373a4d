/*
 * Shows the hero gallery, a grid of hero buttons. Show subscribes to each button's click and
 * selection events, and Hide removes them, so handlers never pile up over repeated visits.
 * Selecting an unlocked hero shows a SELECT input tip, and clicking one passes its ID to the
 * details page and opens it. The purchase flow sets up a confirm dialog, buys locally or through
 * the online helper, and calls Refresh after a successful unlock so every tile re-reads its locked
 * state.
 */
using UnityEngine;
using System;

public class HeroGalleryMenuView : MainMenuBaseView
{
	public  HeroDetailsMenuView 	heroDetailsMenuView;

	public  HeroDetailsButton[] 	characterButtons;

	public UIInputMappingEntry tipUnlockItem;


	protected override void Initialize()
	{
		base.Initialize();
	}

	public override void Show(bool fromHistory)
	{
		// The object is activated before base.Show, and IsVisible reports visibility from this
		// active state.
		gameObject.SetActive(true);

		base.Show(fromHistory);

		for(int iBtn = 0, nbBtn = characterButtons.Length; iBtn < nbBtn; iBtn++)
		{
			HeroDetailsButton heroButton = characterButtons[iBtn];

			// Null array entries are skipped here and in Hide.
			if (heroButton)
			{
				heroButton.OnButtonClick += CharacterButton_OnClick;

				heroButton.OnSelectionChanged += Btn_OnSelectionChanged;
				

			}
		}
	}

	/// <summary>
	/// Shows the SELECT tip only for unlocked heroes. The tip row is repositioned in both branches
	/// because its visible children change.
	/// </summary>
	private void Btn_OnSelectionChanged(UISelectableWidget btn, OnPlayerSelectArgs arg2)
	{
		HeroDetailsButton heroButton = btn as HeroDetailsButton;
		if (heroButton)
		{
			
			HeroInfo brawlerInfo = HeroInfo.GetHeroInfoByID(heroButton.characterID);
			
			bool isUnlocked = Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, brawlerInfo);
			
			if (isUnlocked == true)
			{
				tipUnlockItem.gameObject.SetActive(true);
				
				tipUnlockItem.labelInputName.text = Localization.Get("SELECT");
				uiInputTips.Reposition();
				
			}
			else
			{
				tipUnlockItem.gameObject.SetActive(false);
				uiInputTips.Reposition();
			}
		}
	}

	private void CharacterButton_OnClick(UISelectableWidget btn, int arg2)
	{
		HeroDetailsButton heroButton = btn as HeroDetailsButton;
		if (heroButton)
		{
			HeroInfo brawlerInfo = HeroInfo.GetHeroInfoByID(heroButton.characterID);
			
			bool isUnlocked = Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, brawlerInfo);

			if (isUnlocked == true)
			{
				// The ID must be set before OpenPage, because the details page's Show reads it to
				// pick the hero to display.
				heroDetailsMenuView.CurrentCharacterID = heroButton.characterID;
				BaseMenuController<MainMenuController>.Instance.OpenPage(heroDetailsMenuView);
			}
			else
			{
				return;
			}
		}
	}

	/// <summary>
	/// ConfirmBuyBrawler is passed as the confirm callback, and callbackPopupsDismissed goes
	/// through unchanged to the dialog.
	/// </summary>
	public void ShowConfirmPurchaseBrawler(HeroInfo brawlerCharacter, Action callbackPopupsDismissed)
	{
		BaseMenuController<MainMenuController>.Instance.storeMenuView.confirmPurchaseBrawler.Setup(brawlerCharacter, ConfirmBuyBrawler, callbackPopupsDismissed);
		BaseMenuController<MainMenuController>.Instance.OpenDialogWindow(BaseMenuController<MainMenuController>.Instance.storeMenuView.confirmPurchaseBrawler);
	}
	
	private void ConfirmBuyBrawler(ConfirmPurchaseBrawler dialog)
	{
		GameModeHandler.ActiveMenuController.PreviousView(); // close the popup dialog
		
		// The debug flag chooses a local purchase over the server purchase.
		if (GameplayController.DEBUG.UseLocalPlayerProgress)
		{
			if (Singleton<StoreManager>.Instance.PurchaseBrawlerLocal(dialog.heroInfoToUnlock))
			{
				// Refresh is passed as the dialog's callback, so the tiles are rebuilt with the
				// new unlock.
				GameModeHandler.ActiveMenuController.ShowItemUnlockedDialog(dialog.heroInfoToUnlock, Refresh);
			}
		}
		else
		{
			// Only a gem balance of at least 40 reaches the server call. A lower balance shows the
			// not-enough-gems message and nothing else.
			if (Singleton<StoreManager>.Instance.GetGems() >= 40)
			{
				// !!!  server-side buy  !!!  
				Singleton<OnlineHelper>.Instance.BuyCharacterVariant(dialog.heroInfoToUnlock.storeID, (success)=>
				{
					if (success)
					{
						GameModeHandler.ActiveMenuController.ShowItemUnlockedDialog(dialog.heroInfoToUnlock, Refresh);

					}
					else
					{
						// A failed server purchase shows a connection error, and dismissing it
						// reloads the main menu.
						GameModeHandler.ActiveMenuController.ShowMessageDialog(Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR"), false, () => { EntryPoint.Instance.LoadMainMenu(); });
					}
				});
			}
			else
			{
				BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(Localization.Get("NOT_ENOUGH_GEMS"));
			}
		}
	}

	/// <summary>
	/// A non-empty text shows the tip with that label. The default empty text hides it and clears
	/// the label.
	/// </summary>
	public void UpdateInputTip(string newDisplayText = "")
	{
		if (newDisplayText != string.Empty)
		{
			tipUnlockItem.gameObject.SetActive(true);
			
			tipUnlockItem.labelInputName.text = newDisplayText;
			uiInputTips.Reposition();
		}
		else
		{
			tipUnlockItem.gameObject.SetActive(false);
			tipUnlockItem.labelInputName.text = newDisplayText;
			uiInputTips.Reposition();
		}

	}

	public override void Hide(bool isInHistory)
	{
		base.Hide(isInHistory);

		gameObject.SetActive(false);

		for(int iBtn = 0, nbBtn = characterButtons.Length; iBtn < nbBtn; iBtn++)
		{
			HeroDetailsButton heroButton = characterButtons[iBtn];
			
			if (heroButton)
			{
				heroButton.OnButtonClick -= CharacterButton_OnClick;
				heroButton.OnSelectionChanged -= Btn_OnSelectionChanged;
			}
		}
	}

	public override bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	public override void Refresh()
	{
		for(int iBtn = 0, nbBtn = characterButtons.Length; iBtn < nbBtn; iBtn++)
		{
			// Re-runs each tile's InitCharacter so the locked panels, counts and levels match
			// current progress.
			characterButtons[iBtn].InitCharacter();
		}
	}
}
