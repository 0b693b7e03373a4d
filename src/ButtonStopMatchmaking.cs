/// <summary>
/// The matchmaking bar's stop button: a button with the input hint of the button that stops the
/// search, drawn for the main player's controller.
/// </summary>
public class ButtonStopMatchmaking : UISelectableWidget
{
	public UIInputMappingEntry inputMapping;

	/// <summary>
	/// Redraws the input hint for the controller the main player uses now.
	/// </summary>
	public void UpdateLabelInput()
	{
		if (!inputMapping)
		{
			return;
		}

		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);
		inputMapping.labelInputName.text = Localization.Get("STOP_MATCHMAKING");
		inputMapping.UpdateButtonInput(playerSetup.RewiredControllerType);
	}
}
