/*
 * One row in a lobby list. Refresh stores the lobby and its owning LobbyMenuView, then shows the
 * host title and the joined/capacity count with a matching fill bar. The click handler is attached
 * in Awake and removed in OnDestroy, so it lasts as long as the object does.
 */
using UnityEngine;

public class UILobbyListItem : MonoBehaviour
{
    public ProgressBarHorseshoe progressBar;
    public UILabel hostPlayerNickname;
    public UILabel progressFilledUp;
    public UISelectableWidget thisSelectableWidgetButton;
    public AnimatedAlpha wholeWidgetAnimatedAlpha;

    private LobbyInfoBase _lobbyBase;
    private LobbyMenuView _lobbyMenuView;
    private uint sessionId = 0;

    public LobbyInfoBase CurrentLobby
    {
        get { return _lobbyBase; }
    }

    private void Awake()
    {
        thisSelectableWidgetButton.OnButtonClick += JoinButton_OnButtonClick;
    }

    private void OnDestroy()
    {
        thisSelectableWidgetButton.OnButtonClick -= JoinButton_OnButtonClick;
    }

    public void Refresh(LobbyInfoBase lobbyInfoBase, LobbyMenuView lobbyMenuView)
    {
        _lobbyBase = lobbyInfoBase;
        _lobbyMenuView = lobbyMenuView;

        progressFilledUp.text = lobbyInfoBase.currentJoinedPlayers + "/" + lobbyInfoBase.totalPlayersWhoCanJoin;
        // The float cast avoids integer division, so 3 of 4 gives 0.75; a capacity of 0 produces a
        // non-finite fill value.
        progressBar.FillPercent = lobbyInfoBase.currentJoinedPlayers / (float)(lobbyInfoBase.totalPlayersWhoCanJoin);
        hostPlayerNickname.text = lobbyInfoBase.DisplayTitleName();
    }

    void JoinButton_OnButtonClick(UISelectableWidget btn, int playerIndex)
    {
        if (_lobbyBase != null)
        {
        }
    }
}
