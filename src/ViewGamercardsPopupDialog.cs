/*
 * Lists up to three players, each on a button that opens that player's system profile through the
 * console interface on behalf of a requesting local player. Setup takes the requester's index and
 * the player list and resolves the requester's PlayerSetup. It shows the second and third buttons
 * only when enough players exist and fills the name labels. Show and Hide add and remove the three
 * click handlers, and players past the third are not shown.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pop-up dialog shows the list of player names and allows to show the system profile for a selected player.
/// </summary>
public class ViewGamercardsPopupDialog : BaseMenuView
{
    public UILabel labelTitle;

    public UIGrid gridViewPlayers;
    
    public UISelectableWidget button1;
    public NetworkPlayerIDLabel labelPlayer1;

    public UISelectableWidget button2;
    public NetworkPlayerIDLabel labelPlayer2;

    public UISelectableWidget button3;
    public NetworkPlayerIDLabel labelPlayer3;

    private List<PlayerSetup> playerSetups;

    private int requesterPsIndex;
    /// <summary>
    /// The requesting player's setup; its local platform user ID is passed whenever a profile is
    /// opened.
    /// </summary>
    private PlayerSetup requesterPs;

    public override void Show(bool fromHistory)
    {
        base.gameObject.SetActive(true);
        base.Show(fromHistory);

        button1.OnButtonClick += ButtonViewP1_OnButtonClick;
        button2.OnButtonClick += ButtonViewP2_OnButtonClick;
        button3.OnButtonClick += ButtonViewP3_OnButtonClick;
    }

    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public override void Hide(bool isInHistory)
    {
        button1.OnButtonClick -= ButtonViewP1_OnButtonClick;
        button2.OnButtonClick -= ButtonViewP2_OnButtonClick;
        button3.OnButtonClick -= ButtonViewP3_OnButtonClick;
        
        base.Hide(isInHistory);

        gameObject.SetActive(false);
    }
    
    public void Setup(int requesterPsIndex, List<PlayerSetup> _playerSetups)
    {
        this.playerSetups = _playerSetups;
        this.requesterPsIndex = requesterPsIndex;
        this.requesterPs = Singleton<MenuSelections>.Instance.GetPlayerSetup(requesterPsIndex);

        // The first button is never toggled here. For example, two players hide only the third
        // button and fill labels one and two.
        button2.gameObject.SetActive(playerSetups.Count >= 2);
        button3.gameObject.SetActive(playerSetups.Count >= 3);
        
        // Setup playerNames
        if (playerSetups.Count >= 3)
        {
            labelPlayer3.SetPlayerName(playerSetups[2].PlayerName, playerSetups[2].VerifiedOnlineAccount);
        }
        if (playerSetups.Count >= 2)
        {
            labelPlayer2.SetPlayerName(playerSetups[1].PlayerName, playerSetups[1].VerifiedOnlineAccount);
        }
        if (playerSetups.Count >= 1)
        {
            labelPlayer1.SetPlayerName(playerSetups[0].PlayerName, playerSetups[0].VerifiedOnlineAccount);
        }
    }

    #region Buttons Callbacks
    void ButtonViewP1_OnButtonClick(UISelectableWidget sel, int playerIndex)
    {
        // Each handler checks that the list is set and long enough for its index, so a click
        // before Setup or with too few players does nothing.
        if ( playerSetups != null && playerSetups.Count > 0)
        {
            // Index 0 here and 1 and 2 in the next handlers, matching the row's position in the
            // list passed to Setup.
            Singleton<ConsoleHelper>.Instance.ConsoleInterface.ShowPlayerSystemProfile(requesterPs.LocalPlatformUId, playerSetups[0].OnlinePlayerIDString);
        }
    }
    
    void ButtonViewP2_OnButtonClick(UISelectableWidget sel, int playerIndex)
    {
        if ( playerSetups != null && playerSetups.Count > 1)
        {
            Singleton<ConsoleHelper>.Instance.ConsoleInterface.ShowPlayerSystemProfile(requesterPs.LocalPlatformUId, playerSetups[1].OnlinePlayerIDString);
        }
    }
    
    void ButtonViewP3_OnButtonClick(UISelectableWidget sel, int playerIndex)
    {
        if ( playerSetups != null && playerSetups.Count > 2)
        {
            Singleton<ConsoleHelper>.Instance.ConsoleInterface.ShowPlayerSystemProfile(requesterPs.LocalPlatformUId, playerSetups[2].OnlinePlayerIDString);
        }
    }
    #endregion
}
