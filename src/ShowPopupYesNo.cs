using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

/// <summary>
/// Bring up a modal dialog that shows a message to the Player with Yes/No options
/// Finishes when the player presses Yes and triggers the No event when pressing No.
/// </summary>
public class ShowPopupYesNo : InputFrameFSMAction
{

	[UIHint(UIHint.TextArea)]
	public FsmString popupMessage;
	[UIHint(UIHint.TextArea)]
	public FsmString popupKeyboardMessage;
    [DefaultValue(Value = true)]
    [HutongGames.PlayMaker.Tooltip("Replace [A],[B] set with platform specific strings")]
    public FsmBool formatForButtonInput;
    [RequiredField]
	public FsmEvent noEvent;

	public override void InputOnEnter()
	{

		string tmp_PopUpMessage = null;

		// Text selection and button formatting follow the main player's device, in the same way as
		// the modal popup.
		PlayerSetup tmp_Setup = Singleton<MenuSelections>.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);

		if(!string.IsNullOrEmpty(popupKeyboardMessage.Value) && !tmp_Setup.IsUsingJoystick())
		{
			tmp_PopUpMessage = Localization.Get(popupKeyboardMessage.Value);
		}
		else
		{
			tmp_PopUpMessage = Localization.Get(popupMessage.Value);
		}

		if(formatForButtonInput.Value)
		{
			if(!tmp_Setup.IsUsingJoystick())
			{
                tmp_PopUpMessage = ButtonMappings.FormatTextKeyboardTutorial(tmp_PopUpMessage, "76ff21", Singleton<JoystickMapper>.Instance.IsPrimaryKeyboadOwner(tmp_Setup.RewiredPlayer));
			}
			else
			{
				tmp_PopUpMessage = ButtonMappings.FormatTextWithButtons(tmp_PopUpMessage, tmp_Setup.RewiredControllerType);
			}
		}

		//Show popup
		BaseMenuController<InGameMenuController>.Instance.ShowConfirmDialog(tmp_PopUpMessage, (x) =>
			{
				Finish();
			}, (x) =>
			{
				Fsm.Event(noEvent);
			}, Localization.Get("OK"), Localization.Get("CANCEL"),true);

	}


}
