/*
 * Drives the online menu page. Show subscribes handlers for the private lobby button, BeldeTecApi
 * availability and matchmaking changes, and Hide removes them, so the two calls must stay paired
 * to avoid duplicate subscriptions. UpdateRankedButton recomputes the ranked button on Show and on
 * every availability change. Quick and ranked matches start matchmaking through a coroutine that
 * steps back a page if matchmaking is still running a second later. The private lobby path goes
 * through the local menu view's matchmaking and tutorial checks before opening game mode
 * selection.
 */
using System.Collections;
using BeldeTec.Core;
using Steamworks;
using UnityEngine;

public class OnlineMenuView : MainMenuBaseView
{
    public UISelectableWidget buttonLAN;
    public UISelectableWidget button1v1;
    public UISelectableWidget buttonPrivateLobby;

    public UILabel labelPrivateLobby;
    public UILabel labelPrivateLobbyDescription;
    public BrawloutServerConnectionIcon waitingConnectionPrivateLobby;
    public BrawloutServerConnectionIcon waitingConnectionFriendlyMatch;
    public BrawloutServerConnectionIcon waitingConnectionRankedMatch;

    public PrivateOnlineMenuView privateOnlineMenuView;

    [Header("Ranked")]
    public UIOnlineButton buttonRanked;
    public UILabel buttonRankedLabel;

    public ProgressBarHorseshoeAnimated buttonRankedLockedProgress;

    public GameObject buttonRankedMasteryLocked;

    /// <summary>
    /// True from the start of a matchmaking request until Hide runs.
    /// </summary>
    bool _waitingForAsyncOp;

    protected override void Initialize()
    {
        base.Initialize();
    }

    public override void Show(bool fromHistory)
    {
        gameObject.SetActive(true);
        base.Show(fromHistory);

        // Only starts a reconnect; availability changes arrive later through
        // OnBeldeTecAvailable, which refreshes the ranked button.
        if (!BeldeTec.Core.BeldeTecApi.IsAvailable)
        {
            BeldeTec.Core.BeldeTecApi.TryReconnect();
        }

        // Debug switch that hides the ranked and 1v1 buttons; the null checks allow either one to
        // be unassigned.
        if (GameplayController.DEBUG.hideOnlineMatchmakingModes)
        {
            if (buttonRanked)
            {
                buttonRanked.gameObject.SetActive(false);
            }

            if (button1v1)
            {
                button1v1.gameObject.SetActive(false);
            }
        }

        if (buttonPrivateLobby)
        {
            buttonPrivateLobby.OnButtonClick += ButtonPrivateLobby_OnButtonClick;
        }

        labelPrivateLobby.text = Localization.Get("PRIVATE_LOBBY");
        labelPrivateLobbyDescription.text = Localization.Get("PRIVATE_LOBBY_DESCRIPTION");

        UpdateRankedButton();

        BeldeTecApi.OnBeldeTecAvailable += BeldeTecApi_OnBeldeTecAvailable;

        Singleton<Matchmaking>.Instance.OnMatchmakingChanged += OnMatchmakingChanged;
    }

    void UpdateRankedButton()
    {
        int requiredMastery;
        // requiredMastery is only read in the locked branch, where it feeds the progress
        // horseshoe.
        bool rankedModeUnlocked = Singleton<StoreManager>.Instance.IsRankedModeUnlocked(out requiredMastery);

        if (rankedModeUnlocked || GameplayController.DEBUG.rankedModeUnlocked)
        {
            buttonRankedMasteryLocked.SetActive(false);
            buttonRankedLabel.text = Localization.Get("RANKED_DESCRIPTION");

            // When ranked is unlocked, the button is enabled only while the online API is
            // available; otherwise the waiting indicator shows and the description label is
            // hidden.
            buttonRanked.SetEnabled(BeldeTecApi.IsAvailable, true, false);
            buttonRanked.uiWaitingOnlineConnection.SetActive(!BeldeTecApi.IsAvailable);
            buttonRankedLabel.gameObject.SetActive(BeldeTecApi.IsAvailable);
        }
        else
        {
            buttonRanked.SetEnabled(false, true, false);
            buttonRankedLabel.text = Localization.Get("RANKED_LOCKED_DESCRIPTION");

            buttonRankedMasteryLocked.SetActive(true);
            // Shows the mastery level needed to unlock ranked; the second argument is a quarter of
            // it, so a requirement of 8 passes 2.
            buttonRankedLockedProgress.Show(requiredMastery, requiredMastery / 4f, .2f, 4);
        }
    }

    public override void Hide(bool isInHistory)
    {
        BeldeTecApi.OnBeldeTecAvailable -= BeldeTecApi_OnBeldeTecAvailable;

        // Unity's implicit bool check skips unsubscribing when the Matchmaking object is null or
        // destroyed.
        if (Singleton<Matchmaking>.Instance)
        {
            Singleton<Matchmaking>.Instance.OnMatchmakingChanged -= OnMatchmakingChanged;
        }

        if (buttonPrivateLobby)
        {
            buttonPrivateLobby.OnButtonClick -= ButtonPrivateLobby_OnButtonClick;
        }

        // Clearing this cancels the pending back-navigation of any StartMatchmaking coroutine that
        // is still waiting.
        _waitingForAsyncOp = false;

        base.Hide(isInHistory);
    }

    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        // Toggle2 opens the friend invite overlay only while a multiplayer session is joined;
        // every other button falls through to the base handling.
        if (btn == MenuInputButton.Toggle2)
        {
            if (Brawlout.Multiplayer.MultiplayerSession.Instance.State == Brawlout.Multiplayer.SessionState.SessionJoined)
            {
                Brawlout.Multiplayer.MultiplayerSession.Instance.ShowInviteFriends();
            }
        }
        else
        {
            base.HandleButtonPress(playerIndex, btn);
        }
    }

    void ShowGameModeSelect(ConfirmModalDialog dlg)
    {
        // Forces non-party modes and routes the chosen mode to StartOnlinePrivateLobby before
        // OpenPage, so the selection view is configured before it is shown.
        BaseMenuController<MainMenuController>.Instance.gameModeSelectMenuView.forceNoPartyModes = true;
        BaseMenuController<MainMenuController>.Instance.gameModeSelectMenuView.OnGameModeSelected = BaseMenuController<MainMenuController>.Instance.StartOnlinePrivateLobby;

        BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.gameModeSelectMenuView);
    }

    IEnumerator StartMatchmaking(MultiplayerGameType gameType)
    {
        _waitingForAsyncOp = true;
        
        Singleton<Matchmaking>.Instance.StartMatchmaking(gameType, false);

        // After one second, this goes back to the previous page only if matchmaking is still
        // running, the view has not been hidden, and this page is still the active one.
        yield return new WaitForSeconds(1);

        if (_waitingForAsyncOp && Singleton<Matchmaking>.Instance.IsMatchmaking)
        {
            BaseMenuView activeView = BaseMenuController<MainMenuController>.Instance.GetActiveView();
            if (activeView == (BaseMenuView)this)
            {
                // still active

                // go back
                BaseMenuController<MainMenuController>.Instance.PreviousPage();
            }
        }
    }

    public void QuickMatch_Click()
    {
        // The local menu view decides whether to show the tutorial first; matchmaking starts in
        // the callback.
        BaseMenuController<MainMenuController>.Instance.localMenuView.AskForTutorialOrStart(StartOnlineQuickMatch);
    }

    void StartOnlineQuickMatch(ConfirmModalDialog obj)
    {
        StartCoroutine(StartMatchmaking(MultiplayerGameType.QuickMatch));
    }

    public void RankedMatch_Click()
    {
        // Ignores the click while a matchmaking request is already in progress.
        if (Singleton<Matchmaking>.Instance.IsMatchmaking)
        {
            return;
        }

        StartCoroutine(StartMatchmaking(MultiplayerGameType.RankedMatch));
    }

    private void ButtonPrivateLobby_OnButtonClick(UISelectableWidget sel, int playerIndex)
    {
        BaseMenuController<MainMenuController>.Instance.localMenuView.StopMatchmakingOrStart(TryToStartFriendsPrivateLobby);
    }

    void TryToStartFriendsPrivateLobby(ConfirmModalDialog o)
    {
        // Returns while a private lobby is already waiting to be created, so repeated clicks do
        // not reopen game mode selection.
        if (BaseMenuController<MainMenuController>.Instance.WaitingToCreatePrivateLobby)
        {
            return;
        }
        BaseMenuController<MainMenuController>.Instance.localMenuView.AskForTutorialOrStart(ShowGameModeSelect);
    }

    void OnMatchmakingChanged(bool isMatchmaking)
    {
    }

    private void BeldeTecApi_OnBeldeTecAvailable(bool oldAvail, bool newAvail)
    {
        // Both availability values are ignored; the button is rebuilt from the current IsAvailable
        // state.
        UpdateRankedButton();
    }
}
