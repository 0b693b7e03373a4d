/*
 * Shows a tournament image on a button and opens the configured URL when the button is clicked;
 * the click handler is removed on destroy.
 */
using UnityEngine;

public class UITournamentLinkButton : MonoBehaviour
{
    public string urlTournament;
    public Texture tournamentTexture;
    public UITexture uiTexture;
    public UISelectableWidget button;

    void Awake()
    {
        uiTexture.mainTexture = tournamentTexture;
        button.OnButtonClick += OnButtonClick;
    }

    void OnDestroy()
    {
        button.OnButtonClick -= OnButtonClick;
    }

    void OnButtonClick(UISelectableWidget arg1, int arg2)
    {
        Application.OpenURL(urlTournament);
    }
}
