/*
 * Tabbed replay menu that shows a waiting indicator while the connection is down and gives the
 * main player tab switching and load-more; all other input goes to the base handling.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class BrawloutTVMenuView : TabbedMenuView
{
    public GameObject loadMore;
    public GameObject waitingForOnlineConnection;

    /// <summary>
    /// Null means no state has been applied yet, so the first report always updates the indicator;
    /// repeated equal reports are skipped.
    /// </summary>
    private bool? _lastState = null;

    public void UpdateConnectionState(bool isConnected)
    {
        if(_lastState == null || _lastState != isConnected)
        {
            waitingForOnlineConnection.SetActive(!isConnected);
            _lastState = isConnected;
        }
    }

    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        if (playerIndex == mainPlayerIndex)
        {
            switch (btn)
            {
                case MenuInputButton.SwitchLeft:
                    PreviousTab();
                    break;
                case MenuInputButton.SwitchRight:
                    NextTab();
                    break;
                case MenuInputButton.Toggle2:
                    // Loads more only while the load-more prompt is active and a tab is open
                    // (index -1 means none).
                    if (loadMore.activeSelf)
                    {
                        var openTab = GetOpenTabIndex();
                        if (openTab > -1)
                        {
                            var tabSection = (tabs[openTab] as BrawloutTVSection);
                            tabSection.LoadReplays(true);
                        }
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
    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);
        // The indicator is cleared and the state forgotten, so the next report applies again.
        waitingForOnlineConnection.SetActive(false);
        _lastState = null;
    }
}
