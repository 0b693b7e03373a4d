using UnityEngine;
/// <summary>
/// Extras screen; visibility follows the view's own GameObject active state.
/// </summary>
public class ExtrasMenuView : BaseMenuView
{
    #region Initialization, Shutdown, Menu_View Implementation
    protected override void Initialize()
    {
        base.Initialize();
    }
    /// <summary>
    /// Called when the Extra Scene is selected.
    /// Enables the Extra Scene gameobject
    /// </summary>
    public override void Show(bool fromHistory)
    {
        this.gameObject.SetActive(true);
        base.Show(fromHistory);
    }
    /// <summary>
    /// Called when the Extra Scene is completed or canceled.
    /// Disables the Extra Scene gameobject
    /// </summary>
    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);
        this.gameObject.SetActive(false);
    }
    #region Character Selection Specific Implementation
    /// <summary>
    /// Report back the active status to show if Extra Scene is the current scene
    /// </summary>
    public override bool IsVisible()
    {
        return this.gameObject.activeSelf;
    }
    #endregion
    #endregion
}
