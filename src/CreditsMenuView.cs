using UnityEngine;

/// <summary>
/// The Credits Scene
/// </summary>
public class CreditsMenuView : BaseMenuView
{
    string longStringOfDevelopers = string.Empty;

    #region Initialization, Shutdown, Menu_View Implementation
    protected override void Initialize()
    {
        base.Initialize();
    }
    /// <summary>
    /// Called when the Credits Scene is selected.
    /// Enables the Credits Scene gameobject
    /// </summary>
    public override void Show(bool fromHistory)
    {
        this.gameObject.SetActive(true);
        base.Show(fromHistory);
    }
    /// <summary>
    /// Called when the Credits Scene is completed or canceled.
    /// Disables the Credits Scene gameobject
    /// </summary>
    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);
        this.gameObject.SetActive(false);
    }
    #region Character Selection Specific Implementation
    /// <summary>
    /// Report back the active status to show if Credits Scene is the current scene
    /// </summary>
    public override bool IsVisible()
    {
        return this.gameObject.activeSelf;
    }
    #endregion
    #endregion
    /// <summary>
    /// Ends the credits by returning to the main menu.
    /// </summary>
    public void FinishedScrolling()
    {
        EntryPoint.Instance.LoadMainMenu(false);
    }
    /// <summary>
    /// Only the main player's Generic button leaves the credits; everything else goes to the base
    /// handling.
    /// </summary>
    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        if (playerIndex == BaseMenuView.mainPlayerIndex)
        {
            switch (btn)
            {
                case MenuInputButton.Generic:
                    EntryPoint.Instance.LoadMainMenu(false);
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
}
