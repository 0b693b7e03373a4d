/*
 * Shows a colored warning icon when GameplayController's IUPS value falls to a threshold:
 * mediumColor at 50 or below, and badColor at 40 or below.
 */
using UnityEngine;

public class IUPSIndicator : MonoBehaviour
{
    public UITexture uiIndicator;
    public Color mediumColor;
    public Color badColor;
    public int mediumIupsLimit = 50;
    public int badIupsLimit = 40;

    void Start()
    {
        if (uiIndicator)
            uiIndicator.gameObject.SetActive(false);

        // Turns itself off when a multiplayer instance exists but hasn't started; with no instance
        // at all it keeps running.
        if (NORDEVEXMultiplayer.Instance && !NORDEVEXMultiplayer.Instance.IsStarted)
        {
            this.enabled = false;
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (NORDEVEXMultiplayer.Instance && !NORDEVEXMultiplayer.Instance.IsStarted)
            return;

        if (uiIndicator)
        {
            // For example, an IUPS of 45 shows mediumColor and 40 shows badColor; 51 hides the
            // icon.
            if (GameplayController.Instance.IUPS <= mediumIupsLimit)
            {
                uiIndicator.gameObject.SetActive(true);
                uiIndicator.color = mediumColor;
                if (GameplayController.Instance.IUPS <= badIupsLimit)
                    uiIndicator.color = badColor;
            }
            else
            {
                uiIndicator.gameObject.SetActive(false);
            }
        }
    }
}
