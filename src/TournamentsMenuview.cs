/*
 * Menu view that activates its game object before base Show, deactivates it after base Hide, and
 * reports that object's own active flag as visibility.
 */
using UnityEngine;

public class TournamentsMenuView : BaseMenuView
{
    protected override void Initialize()
    {
        base.Initialize();
    }

    public override void Show(bool fromHistory)
    {
        gameObject.SetActive(true);
        base.Show(fromHistory);
    }

    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);
        gameObject.SetActive(false);
    }

    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }
}
