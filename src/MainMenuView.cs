/*
 * Drives the main menu screen. On Show it resets the change-user bar, starts main-menu music when
 * another track is playing, and moves focus off the TV button when the BeldeTec API is
 * unavailable. It also subscribes to TV-button, matchmaking and multiplayer-session events, and
 * Hide removes those subscriptions. While nothing is loading, Update polls OnlineHelper each frame
 * for play-together requests and session invites: it shows a status dialog first, then joins the
 * invited session once the multiplayer session reports Initialized. The later SessionJoined state
 * change starts a four-player private-lobby game, and holding Back for one second quits the
 * application.
 */
using System;
using System.Collections;
using BeldeTec.Core;
using Brawlout;
using Brawlout.Multiplayer;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuView : MainMenuBaseView
{
    public UISelectableWidget buttonTV;

    public GameObject buttonLocalMatches;

    public GameObject buttonTournaments;

    public GameObject buttonOnlineModes;

    public UIProgressBar progressChangeUser;

    public UITable changeUserTable;

    public GameObject notificationBarServerMaintenance;

    public UILabel labelNotificationServerMaintenance;

    public GameObject loadingOnline;

    public GameObject loadingTournament;

    public GameObject loadingBrawloutTV;

    private float _holdChangeUserSeconds;

    private bool _backSwitchUserPressed;

    private bool _backButtonPressed;

    private float _holdBSeconds;

    private bool _istvButtonClicked;

    /// <summary>
    /// Activates the GameObject before base.Show runs, and every event handler added here is
    /// removed again in Hide.
    /// </summary>
    public override void Show(bool fromHistory)
    {
        base.gameObject.SetActive(true);
        base.Show(fromHistory);
        if ((bool)progressChangeUser)
        {
            progressChangeUser.value = 0f;
        }
        BaseMenuController<MainMenuController>.Instance.UpdateBackgroundTextureToCurrentLevel();
        // The main-menu playlist starts only when nothing is playing or the current track is not
        // one of the configured main-menu soundtracks, so returning from another page keeps the
        // running song instead of restarting it.
        if (Singleton<AudioManager>.Instance.CurrentSoundtrack == null || Array.IndexOf(EntryPoint.GLOBAL_CONFIG.uiOptions.mainMenu_Soundtracks, Singleton<AudioManager>.Instance.CurrentSoundtrack) == -1)
        {
            Singleton<AudioManager>.Instance.PlaySoundtrack(EntryPoint.GLOBAL_CONFIG.uiOptions.mainMenu_Soundtracks);
            if ((bool)Singleton<AudioManager>.Instance.defaultSnapshot)
            {
                Singleton<AudioManager>.Instance.defaultSnapshot.TransitionTo(0f);
            }
        }
        // When the BeldeTec API is not available and the TV button holds the main player's focus,
        // focus moves to the first entry of startSelectedList; with an empty list focus is left as
        // it is.
        if (!BeldeTecApi.IsAvailable)
        {
            UISelectableWidget selectedObject = GetSelectedObject(BaseMenuView.mainPlayerIndex);
            if (selectedObject == buttonTV && startSelectedList.Length != 0)
            {
                SetSelectedObject(BaseMenuView.mainPlayerIndex, startSelectedList[0]);
            }
        }
        if (buttonTV.gameObject.activeInHierarchy)
        {
            buttonTV.SetEnabled(isEnabled: true);
        }
        buttonTV.OnButtonClick += ButtonTV_OnButtonClick;
        Singleton<Matchmaking>.Instance.OnMatchmakingChanged += OnMatchmakingChanged;
        // A view shown from history skips this refresh; later matchmaking changes still reach it
        // through the OnMatchmakingChanged subscription above.
        if (!fromHistory)
        {
            UpdateMatchmakingLoading();
        }
        StartCoroutine(DelayedShowInvalidVersionCR());
        if (Singleton<OnlineHelper>.Instance.NeedToShowDailyRewards)
        {
            BaseMenuController<MainMenuController>.Instance.ShowDailyRewards();
        }
        if (GameplayController.DEBUG.hideOnlineFeatures)
        {
            buttonTV.gameObject.SetActive(value: false);
            buttonOnlineModes.SetActive(value: false);
        }
        MultiplayerSession.Instance.OnStateChanged += MultiplayerSession_OnStateChanged;
    }

    /// <summary>
    /// Waits half a second of real time, unaffected by Time.timeScale. It then shows the
    /// out-of-date dialog only if the authentication error is fatal and this view is still visible
    /// and still the controller's active view, so the dialog never appears over a page the player
    /// has already moved to.
    /// </summary>
    private IEnumerator DelayedShowInvalidVersionCR()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        if (IsVisible() && BeldeTecApi.AuthenticationErrorFatal && BaseMenuController<MainMenuController>.Instance.GetActiveView() == this)
        {
            BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(Localization.Get("CLIENT_IS_OUT_OF_DATE") + "\n" + Localization.Get("PLEASE_RESTART_STEAM_TO_GET_UPDATE"));
        }
    }

    public override bool IsVisible()
    {
        return base.gameObject.activeSelf;
    }

    /// <summary>
    /// Each target is checked with Unity's bool conversion, which is false for destroyed objects,
    /// so Hide can run while singletons are being torn down. Clearing WaitingToJoinPrivateLobby
    /// leaves no pending private-lobby join behind this view.
    /// </summary>
    public override void Hide(bool isInHistory)
    {
        if ((bool)buttonTV)
        {
            buttonTV.OnButtonClick -= ButtonTV_OnButtonClick;
        }
        if ((bool)Singleton<Matchmaking>.Instance)
        {
            Singleton<Matchmaking>.Instance.OnMatchmakingChanged -= OnMatchmakingChanged;
        }
        if ((bool)MultiplayerSession.Instance)
        {
            MultiplayerSession.Instance.OnStateChanged -= MultiplayerSession_OnStateChanged;
        }
        if ((bool)BaseMenuController<MainMenuController>.Instance)
        {
            BaseMenuController<MainMenuController>.Instance.WaitingToJoinPrivateLobby = false;
        }
        base.Hide(isInHistory);
    }

    /// <summary>
    /// Back and Toggle2 are only recorded as held flags here and in HandleButtonRelease; every
    /// other button goes to the base view. UpdateMenuView reads the Back flag each frame to time
    /// the hold.
    /// </summary>
    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        switch (btn)
        {
            case MenuInputButton.Toggle2:
                _backSwitchUserPressed = true;
                break;
            case MenuInputButton.Back:
                _backButtonPressed = true;
                break;
            default:
                base.HandleButtonPress(playerIndex, btn);
                break;
        }
    }

    public override void HandleButtonRelease(int playerIndex, MenuInputButton btn)
    {
        switch (btn)
        {
            case MenuInputButton.Toggle2:
                _backSwitchUserPressed = false;
                break;
            case MenuInputButton.Back:
                _backButtonPressed = false;
                break;
            default:
                base.HandleButtonRelease(playerIndex, btn);
                break;
        }
    }

    /// <summary>
    /// _holdBSeconds is both the hold timer and the bar's visibility state, and a negative value
    /// means progressGoBack is hidden. While Back is held it grows by frame time, and
    /// Application.Quit is called once it reaches 1 second. After release it shrinks at the same
    /// rate, and dropping below zero hides the bar; releasing after 0.6 s, for example, drains the
    /// bar over about 0.6 s.
    /// </summary>
    public override void UpdateMenuView()
    {
        base.UpdateMenuView();
        if (_backButtonPressed)
        {
            if (_holdBSeconds < 0f)
            {
                _holdBSeconds = 0f;
                progressGoBack.gameObject.SetActive(value: true);
                uiInputTips.Reposition();
            }
            // Growth stops at 1, so the quit call happens on the frame the threshold is crossed
            // and not again on later frames.
            if (_holdBSeconds < 1f)
            {
                _holdBSeconds += Time.deltaTime;
                if (_holdBSeconds >= 1f)
                {
                    Application.Quit();
                }
            }
        }
        else if (_holdBSeconds >= 0f)
        {
            _holdBSeconds -= Time.deltaTime;
            if (_holdBSeconds < 0f)
            {
                progressGoBack.gameObject.SetActive(value: false);
                uiInputTips.Reposition();
            }
        }
        // The bar value is the raw hold time, so the bar reads full at 1 second.
        if (_holdBSeconds >= 0f)
        {
            progressGoBack.value = _holdBSeconds;
        }
    }

    private void Update()
    {
        // Invite and play-together handling waits until EntryPoint no longer reports loading.
        if (!EntryPoint.Instance.IsLoading)
        {
            ProcessPlayTogether();
            ProcessInvites();
        }
    }

    private void UpdateMatchmakingLoading()
    {
    }

    /// <summary>
    /// Each play-together request is handled once. createLobbyProcessed is set before the dialog
    /// calls so later frames skip the request, any pending session invite is cleared, and open
    /// dialogs are replaced by the lobby-creation message.
    /// </summary>
    private void ProcessPlayTogether()
    {
        if (Singleton<OnlineHelper>.Instance.PlayTogetherInfo != null && !Singleton<OnlineHelper>.Instance.PlayTogetherInfo.createLobbyProcessed)
        {
            PlayTogetherHostInfo playTogetherInfo = Singleton<OnlineHelper>.Instance.PlayTogetherInfo;
            Singleton<OnlineHelper>.Instance.PlayTogetherInfo.createLobbyProcessed = true;
            Singleton<OnlineHelper>.Instance.ClearInvitedSession();
            BaseMenuController<MainMenuController>.Instance.CloseAllDialogs();
            BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(Localization.Get("CREATING_PLAY_TOGETHER_LOBBY"));
        }
    }

    /// <summary>
    /// Invites are handled in two phases across frames. First, an invite whose popup hasn't been
    /// shown is checked against the main player's online ID: a zero ID or a different invited
    /// player discards it, otherwise the joining dialog appears. Second, once the popup has been
    /// shown and the session is Initialized, the invite is cleared before joining so it is joined
    /// only once.
    /// </summary>
    private void ProcessInvites()
    {
        if (Singleton<OnlineHelper>.Instance.SessionInvite != null && !Singleton<OnlineHelper>.Instance.SessionInvite.showedPopup)
        {
            // Marked first so this first phase runs only once per invite, whichever branch
            // follows.
            Singleton<OnlineHelper>.Instance.SessionInvite.showedPopup = true;
            ulong onlinePlayerID = Singleton<MenuSelections>.Instance.MainPlayerSetup.OnlinePlayerID;
            if (onlinePlayerID == 0L || onlinePlayerID != Singleton<OnlineHelper>.Instance.SessionInvite.invitedPlayerId)
            {
                Debug.LogError("Invited player is not our main player! ignoring invite...");
                Singleton<OnlineHelper>.Instance.ClearInvitedSession();
                return;
            }
            BaseMenuController<MainMenuController>.Instance.CloseAllDialogs();
            string text = Localization.Get("JOINING_LOBBY");
            if (!string.IsNullOrEmpty(Singleton<OnlineHelper>.Instance.SessionInvite.senderPlayerName))
            {
                // With a sender name, an accepted invitation shows the accepting-from line above
                // the joining line; otherwise the name appears below the joining line.
                text = (Singleton<OnlineHelper>.Instance.SessionInvite.acceptedInvitation ? string.Format(Localization.Get("ACCEPTING_INVITATION_FROM_X"), Singleton<OnlineHelper>.Instance.SessionInvite.senderPlayerName) + "\n" + Localization.Get("JOINING_LOBBY") : (Localization.Get("JOINING_LOBBY") + "\n" + Singleton<OnlineHelper>.Instance.SessionInvite.senderPlayerName));
            }
            else
            {
                text = Localization.Get("JOINING_LOBBY");
            }
            BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(text);
        }
        if (Singleton<OnlineHelper>.Instance.SessionInvite != null && Singleton<OnlineHelper>.Instance.SessionInvite.showedPopup && MultiplayerSession.Instance.State == SessionState.Initialized)
        {
            SessionInviteInfo sessionInvite = Singleton<OnlineHelper>.Instance.SessionInvite;
            Singleton<OnlineHelper>.Instance.ClearInvitedSession();
            JoinInvite(sessionInvite);
        }
    }

    /// <summary>
    /// The flag is set before JoinSession so that MultiplayerSession_OnStateChanged can tell the
    /// following SessionJoined came from this invite.
    /// </summary>
    private void JoinInvite(SessionInviteInfo inviteInfo)
    {
        BaseMenuController<MainMenuController>.Instance.WaitingToJoinPrivateLobby = true;
        SessionAttribute[] privateLobbyAttributes = Singleton<OnlineHelper>.Instance.GetPrivateLobbyAttributes();
        MultiplayerSession.Instance.JoinSession(inviteInfo.sessionHandle, privateLobbyAttributes);
    }

    /// <summary>
    /// Splits the minutes into hours and leftover minutes and leaves out any zero part: 125 gives
    /// "2h 5m", 120 gives "2h " and 45 gives "45m". Zero or negative minutes hide the banner.
    /// </summary>
    public void ShowServerMaintenance(int minutes = 0)
    {
        if (minutes > 0)
        {
            notificationBarServerMaintenance.SetActive(value: true);
            int num = minutes % 60;
            int num2 = minutes / 60;
            string text = string.Empty;
            if (num2 > 0)
            {
                text = num2 + "h ";
            }
            if (num > 0)
            {
                text = text + num + "m";
            }
            labelNotificationServerMaintenance.text = string.Format(Localization.Get("NETWORK_MAINTENANCE_FOR_X"), text);
        }
        else
        {
            notificationBarServerMaintenance.SetActive(value: false);
        }
    }

    /// <summary>
    /// Adds or removes the TV click handler as availability changes. When availability is lost and
    /// the TV button has focus, focus moves to startSelectedList[0], so that list must hold at
    /// least one widget.
    /// </summary>
    private void BeldeTecApi_OnBeldeTecAvailable(bool available)
    {
        if (available)
        {
            buttonTV.OnButtonClick += ButtonTV_OnButtonClick;
        }
        else
        {
            buttonTV.OnButtonClick -= ButtonTV_OnButtonClick;
            UISelectableWidget selectedObject = GetSelectedObject(BaseMenuView.mainPlayerIndex);
            if (selectedObject == buttonTV)
            {
                SetSelectedObject(BaseMenuView.mainPlayerIndex, startSelectedList[0]);
            }
        }
        if (available)
        {
            buttonTV.SetEnabled(isEnabled: true, silent: true);
        }
        else
        {
            buttonTV.SetEnabled(isEnabled: false, silent: false);
        }
    }

    public void Button_Url_Twitter()
    {
        Application.OpenURL(Consts.URL_TWITTER);
    }

    public void Button_SwitchUser()
    {
        Singleton<ConsoleHelper>.Instance.ConsoleInterface.SwitchUser(18446744073709551615uL);
    }

    public void Button_Url_Facebook()
    {
        Application.OpenURL(Consts.URL_FACEBOOK);
    }

    public void Button_Url_Discord()
    {
        Application.OpenURL(Consts.URL_DISCORD);
    }

    public void Button_Url_Reddit()
    {
        Application.OpenURL(Consts.URL_REDDIT);
    }

    public void Button_Url_Roadmap()
    {
        Application.OpenURL(Consts.URL_ROADMAP);
    }

    public void Button_Url_Forum()
    {
        Application.OpenURL(Consts.URL_FORUM);
    }

    public void Button_Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// A new matchmaking search of the given type starts only when none is already running, so a
    /// repeated click doesn't start a second search.
    /// </summary>
    private void ButtonQuickMatch_OnButtonClick(UISelectableWidget sel, int playerIndex)
    {
        if (!Singleton<Matchmaking>.Instance.IsMatchmaking)
        {
            Singleton<Matchmaking>.Instance.StartMatchmaking(MultiplayerGameType.QuickMatch);
        }
    }

    private void ButtonRankedMatch_OnButtonClick(UISelectableWidget sel, int playerIndex)
    {
        if (!Singleton<Matchmaking>.Instance.IsMatchmaking)
        {
            Singleton<Matchmaking>.Instance.StartMatchmaking(MultiplayerGameType.RankedMatch);
        }
    }

    private void ButtonTV_OnButtonClick(UISelectableWidget sel, int playerIndex)
    {
        BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.tvMenuView);
    }

    private void OnMatchmakingChanged(bool isMatchmaking)
    {
        UpdateMatchmakingLoading();
    }

    /// <summary>
    /// Only a SessionJoined that arrives while JoinInvite's flag is set starts multiplayer: the
    /// flag is cleared first, the player count is set to 4 and a private-lobby game starts. Other
    /// states change nothing here.
    /// </summary>
    private void MultiplayerSession_OnStateChanged(SessionState oldState, SessionState newState)
    {
        switch (newState)
        {
            case SessionState.SessionJoined:
                if (BaseMenuController<MainMenuController>.Instance.WaitingToJoinPrivateLobby)
                {
                    BaseMenuController<MainMenuController>.Instance.WaitingToJoinPrivateLobby = false;
                    Singleton<MenuSelections>.Instance.playerCount = 4;
                    Singleton<NORDEVEXMultiplayer>.Instance.StartMultiplayer(MultiplayerGameType.PrivateLobby);
                }
                break;
            case SessionState.Initialized:
                break;
        }
    }
}
