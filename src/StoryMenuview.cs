/*
 * Menu view whose visibility is its game object's own active flag, switched on before base Show
 * and off after base Hide.
 */
using UnityEngine;

public class StoryMenuView : BaseMenuView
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
