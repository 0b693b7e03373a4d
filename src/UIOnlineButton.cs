/*
 * Online menu button with two display states: without a connection it dims its background to half
 * alpha, hides the description and shows the waiting indicator; with a connection it restores full
 * alpha and reverses both.
 */
using BeldeTec.Core;
using UnityEngine;

public class UIOnlineButton : UISelectableWidget
{
    public AnimatedAlpha backgroundImageAlpha;
    public UILabel labelButtonDescription;
    public GameObject uiWaitingOnlineConnection;

    public void SetNoConnectionAvailable()
    {
        backgroundImageAlpha.alpha = 0.5f;

        labelButtonDescription.gameObject.SetActive(false);
        uiWaitingOnlineConnection.SetActive(true);
    }

    public void SetConnectionAvailable()
    {
        backgroundImageAlpha.alpha = 1f;
        labelButtonDescription.gameObject.SetActive(true);
        uiWaitingOnlineConnection.SetActive(false);
    }
}
