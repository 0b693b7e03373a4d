/// <summary>
/// Represents the practice menu view.
/// </summary>
public class PracticeMenuView : TabbedMenuView
{
	/// <summary>
	/// Asks the open tab to hide first, passing HideInternal as its callback to step the active
	/// menu controller back, then hides the view itself.
	/// </summary>
	public override void Hide(bool isInHistory)
	{
		var openTabIndex = GetOpenTabIndex();
		tabs[openTabIndex].Hide(HideInternal);
        
		base.Hide(isInHistory);
		
		ApplyCustomPracticeSettings();
	}

	private void ApplyCustomPracticeSettings()
	{
		foreach (var practiceMenuTab in tabs)
		{
		}
	}

    #region Input
	/// <summary>
	/// Only the main player's SwitchLeft and SwitchRight presses cycle tabs; every other button or
	/// player goes to the base handling.
	/// </summary>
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
    #endregion

    #region Private Methods
	private void HideInternal()
	{
		GameModeHandler.ActiveMenuController.PreviousView ();
    }
    #endregion
}
