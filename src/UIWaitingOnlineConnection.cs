/*
 * Extends the server connection icon with a message label. When the online API is unavailable, it
 * picks a localized message for the connecting, server-error or offline case. Show sets a fixed
 * message and icon state and stops later enables from refreshing through the base class.
 */
using BeldeTec.Core;

public class UIWaitingOnlineConnection : BrawloutServerConnectionIcon
{
    public UILabel labelMessage;
    public bool connectingToBrawloutServer;

    public bool updateOnEnable = true;

    /// <summary>
    /// Show clears updateOnEnable, so after re-enabling, the base refresh does not replace the
    /// message Show set.
    /// </summary>
    protected override void OnEnable()
    {
        if (updateOnEnable)
        {
            base.OnEnable();
        }
    }

    public void Show(string message, bool loading)
    {
        labelMessage.text = message;
        connecting.SetActive(loading);
        offline.SetActive(!loading);
        updateOnEnable = false;
        gameObject.SetActive(true);
    }

    protected override void UpdateState()
    {
        base.UpdateState();

        // The message changes only while the API is unavailable. Connecting comes first, then the
        // server-error flag, then the generic offline text.
        if (!BeldeTecApi.IsAvailable)
        {
            if (BeldeTecApi.IsConnecting)
            {
                labelMessage.text = Localization.Get("WAITING_FOR_ONLINE_CONNECTION");
            }
            else if (connectingToBrawloutServer)
            {
                labelMessage.text = Localization.Get("BRAWLOUT_SERVER_CONNECTION_ERROR");
            }
            else
            {
                labelMessage.text = Localization.Get("ONLINE_CONNECTION_REQUIRED");
            }
        }
    }
}
