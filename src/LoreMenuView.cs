/*
 * Shows one character biography at a time. Every ShowBio method hides all eight bio objects
 * through HideAllBios and then activates its own, so the visible bio switches cleanly. Opening the
 * page activates it and starts on the Olaf Tyson bio.
 */
using UnityEngine;

public class LoreMenuView : MainMenuBaseView
{
    public GameObject bioPaco;
    public GameObject bioKingApu;
    public GameObject bioVolt;
    public GameObject bioSephira;
    public GameObject bioChiefFeathers;
    public GameObject bioOlafTyson;
    public GameObject bioDrifter;
    public GameObject bioJuan;

    protected override void Initialize()
    {
        base.Initialize();
    }

    public void ShowBioPaco()
    {
        HideAllBios();
        bioPaco.SetActive(true);
    }

    public void ShowBioDrifter()
    {
        HideAllBios();
        bioDrifter.SetActive(true);
    }
    public void ShowBioJuan()
    {
        HideAllBios();
        bioJuan.SetActive(true);
    }
    public void ShowBioKingApu()
    {
        HideAllBios();
        bioKingApu.SetActive(true);
    }

    public void ShowBioVolt()
    {
        HideAllBios();
        bioVolt.SetActive(true);
    }

    public void ShowBioSephira()
    {
        HideAllBios();
        bioSephira.SetActive(true);
    }

    public void ShowBioChiefFeathers()
    {
        HideAllBios();
        bioChiefFeathers.SetActive(true);
    }

    public void ShowBioOlafTyson()
    {
        HideAllBios();
        bioOlafTyson.SetActive(true);
    }

    private void HideAllBios()
    {
        // Must list every bio field, or a bio left out here would stay visible next to the newly
        // selected one.
        bioPaco.SetActive(false);
        bioKingApu.SetActive(false);
        bioVolt.SetActive(false);
        bioSephira.SetActive(false);
        bioChiefFeathers.SetActive(false);
        bioOlafTyson.SetActive(false);
        bioDrifter.SetActive(false);
        bioJuan.SetActive(false);
    }

    public override void Show(bool fromHistory)
	{
        base.gameObject.SetActive(true);
        base.Show(fromHistory);

        // The bio is reset to this default on every Show, including when the page is shown from
        // history.
        ShowBioOlafTyson();
    }
    
    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);
        base.gameObject.SetActive(false);
    }

    public override bool IsVisible()
    {
        return base.gameObject.activeSelf;
    }
}
