/*
 * Asks the player to confirm unlocking a hero. Setup fills in the gem and coin balances, the
 * hero's stats texture, its localized name and a price label of 40. Show hooks the yes button,
 * whose positive action is taken and cleared so it runs once. Hide unhooks the button, drops that
 * action, and runs the dismissed callback once. Back just goes to the previous view.
 */
using System;
using UnityEngine;

public class ConfirmPurchaseBrawler : BaseMenuView
{
	public HeroInfo heroInfoToUnlock { get; set; }

	public override bool IsVisible()
	{
		return base.gameObject.activeSelf;
	}

	public void Setup(HeroInfo _heroInfo, Action<ConfirmPurchaseBrawler> positiveAction, Action callbackPopupDismissed)
	{
		// Setup must come before Show; the stored hero is read right away for its texture and
		// name.
		this.heroInfoToUnlock = _heroInfo;
		this.labelCurrencyGems.text = "{G} " + Singleton<StoreManager>.Instance.GetGems();
		this.labelCurrencyCoins.text = "{C} " + Singleton<StoreManager>.Instance.GetCoins();
		this.textureCharacter.mainTexture = this.heroInfoToUnlock.textureHeroStats;
		this.labelButtonBuy.text = "{G} " + 40;
		this.labelDialogTitle.text = Localization.Get(this.heroInfoToUnlock.displayName, true);
		this._positiveAction = positiveAction;
		this._callbackPopupDismissed = callbackPopupDismissed;
	}

	public override void Show(bool fromHistory)
	{
		base.gameObject.SetActive(true);
		base.Show(fromHistory);
		this.buttonYes.OnButtonClick += this.ButtonYes_OnButtonClick;
	}

	private void ButtonYes_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		// Copying and clearing before the call makes repeated clicks do nothing until Setup runs
		// again.
		Action<ConfirmPurchaseBrawler> action = this._positiveAction;
		this._positiveAction = null;
		EventHandlerExtensions.InvokeSafe<ConfirmPurchaseBrawler>(action, this);
	}

	public override void Hide(bool isInHistory)
	{
		this.buttonYes.OnButtonClick -= this.ButtonYes_OnButtonClick;
		base.gameObject.SetActive(false);
		this._positiveAction = null;
		// The dismissed callback runs on every hide, after yes or after back, and is cleared so it
		// fires only once.
		if (this._callbackPopupDismissed != null)
		{
			EventHandlerExtensions.InvokeSafe(this._callbackPopupDismissed);
			this._callbackPopupDismissed = null;
		}
		base.Hide(isInHistory);
	}

	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		if (playerIndex == BaseMenuView.mainPlayerIndex)
		{
			if (btn == MenuInputButton.Back)
			{
				GameModeHandler.ActiveMenuController.PreviousView();
				return;
			}
			base.HandleButtonPress(playerIndex, btn);
			return;
		}
		base.HandleButtonPress(playerIndex, btn);
	}

	public UISelectableWidget buttonYes;

	public UILabel labelCurrencyGems;

	public UILabel labelCurrencyCoins;

	public UITexture textureCharacter;

	public UILabel labelButtonBuy;

	public UILabel labelDialogTitle;

	private Action<ConfirmPurchaseBrawler> _positiveAction;

	private Action _callbackPopupDismissed;
}
