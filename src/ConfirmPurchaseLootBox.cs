/*
 * Confirmation popup for buying a pinata. Setup fills the labels and texture and stores two
 * callbacks, Show wires the Yes button, and Hide unwires it and fires the dismissal callback.
 * Setup has to run before Show, because the Yes handler only invokes the action that Setup stored.
 */
using UnityEngine;

public class ConfirmPurchaseLootBox : BaseMenuView
{
    public UISelectableWidget buttonYes;
    public UILabel labelCurrencyGems;
    public UILabel labelCurrencyCoins;
    public UITexture textureItemToBuy;
    public UILabel labelButtonBuy;
    public UILabel labelDialogTitle;

    public Pinata.PinataType2 pinataType;

    /// <summary>
    /// Receives this dialog when Yes is pressed, and is kept until the first press or until Hide,
    /// whichever comes first.
    /// </summary>
    System.Action<ConfirmPurchaseLootBox> _positiveAction = null;
    System.Action _callbackPopupDismissed = null;

    public override bool IsVisible() {
        return gameObject.activeSelf;    
    }

    public void Setup(Pinata.PinataType2 _pinataType, string title, string buttonBuyText, Texture2D itemTexture, System.Action<ConfirmPurchaseLootBox> positiveAction, System.Action callbackPopupDismissed) {
        pinataType = _pinataType;
        labelCurrencyGems.gameObject.SetActive(false);
        // Only the coin balance is shown, since the gems label is hidden above. The balance is
        // read once here, so it does not change while the popup stays open.
        labelCurrencyCoins.text = "{C} " + Singleton<StoreManager>.Instance.GetCoins();
        textureItemToBuy.mainTexture = itemTexture;
        labelButtonBuy.text = buttonBuyText;
        labelDialogTitle.text = title;
        _positiveAction = positiveAction;
        _callbackPopupDismissed = callbackPopupDismissed;
    }

    public override void Show(bool fromHistory) {
        gameObject.SetActive(true);
        base.Show(fromHistory);
        // The handler is subscribed on every Show and removed in Hide, so Show and Hide must stay
        // paired or one click would fire it more than once.
        buttonYes.OnButtonClick += ButtonYes_OnButtonClick;
    }

    void ButtonYes_OnButtonClick(UISelectableWidget arg1, int arg2) {
        // The field is cleared before the call, so the action given to Setup runs at most once,
        // even if Yes is clicked again before the dialog closes.
        var a = _positiveAction;
        _positiveAction = null;
        a.InvokeSafe(this);
    }

    public override void Hide(bool isInHistory) {
        buttonYes.OnButtonClick -= ButtonYes_OnButtonClick;
        gameObject.SetActive(false);
        _positiveAction = null;
        // The dismissal callback runs once per Setup and is then cleared, so a later Hide without
        // a new Setup skips this step.
        if (_callbackPopupDismissed != null) {
            _callbackPopupDismissed.InvokeSafe();
            _callbackPopupDismissed = null;
        }
        base.Hide(isInHistory);
    }
    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        if (playerIndex == BaseMenuView.mainPlayerIndex)
        {
            switch (btn)
            {
                case MenuInputButton.Cancel:
                    GameModeHandler.ActiveMenuController.PreviousView();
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
}
