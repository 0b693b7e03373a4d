#pragma warning disable 1591
using System;
using UnityEngine;

public class StoreRedeemSection : TabView
{
    public UISelectableWidget buttonRedeem;
    public GameObject waitingForOnlineConnection;

    public override void Show()
    {
        gameObject.SetActive(true);

        base.Show();

        StoreMenuView storeMenuView = parentMenuView as StoreMenuView;
        if (storeMenuView)
        {
            storeMenuView.UpdateInputTip(Localization.Get("SELECT", true));
            BaseMenuController<MainMenuController>.Instance.characterShowcase.ShowShowcase(true);
        }

        StatsMenuView statsMenuView = parentMenuView as StatsMenuView;
        if (statsMenuView)
        {
            statsMenuView.uiInputSelect.labelInputName.text = Localization.Get("SELECT", true);
            parentMenuView.uiInputTips.Reposition();
        }

        SetSelectedWidget(buttonRedeem);
        Singleton<OnlineHelper>.Instance.OnUserTriesToGetOnline();

        // The event reports only changes, so the direct call with the current availability sets
        // the initial state.
        BeldeTec.Core.BeldeTecApi.OnBeldeTecAvailable += UpdateMenuViewOnConnectionChange;
        UpdateMenuViewOnConnectionChange(false, BeldeTec.Core.BeldeTecApi.IsAvailable);
    }

    private void UpdateMenuViewOnConnectionChange(bool oldAvail, bool newAvail)
    {
        bool showWaitingForConnection = !newAvail;
        waitingForOnlineConnection.SetActive(showWaitingForConnection);
        buttonRedeem.gameObject.SetActive(!showWaitingForConnection);
    }

    public override void Hide(System.Action onHideDelayed)
    {
        base.Hide(onHideDelayed);
        waitingForOnlineConnection.gameObject.SetActive(false);
        gameObject.SetActive(false);

        BeldeTec.Core.BeldeTecApi.OnBeldeTecAvailable -= UpdateMenuViewOnConnectionChange;
    }
}
