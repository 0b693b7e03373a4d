using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

/// <summary>
/// Bring up a modal dialog that shows a message to the Player
/// Finishes when the player pressed the OK button
/// </summary>
public class ShowPopupModal : FsmStateAction
{
	//Localization key
	[RequiredField]
	[UIHint(UIHint.TextArea)]
	[HutongGames.PlayMaker.Tooltip("Localization key")]
	public FsmString message;
	[UIHint(UIHint.TextArea)]
	public FsmString keyboardMessage;
	public FsmString buttonsOnlySymbols;
	public FsmBool showButton;


    [DefaultValue(Value = true)]
    [HutongGames.PlayMaker.Tooltip("Replace [A],[B] set with platform specific strings")]
    public FsmBool formatForButtonInput;


	public override void OnEnter()
	{
		// Prompts always follow the main player's device, whatever player the tutorial step
		// concerns.
		PlayerSetup tmp_Setup = Singleton<MenuSelections>.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);

		string tmp_OutputMessage = null;

		//Replace the keyboard message chunk with tutorial keyboard mapping
		if(!string.IsNullOrEmpty(keyboardMessage.Value) && !tmp_Setup.IsUsingJoystick())
		{
			tmp_OutputMessage = Localization.Get(keyboardMessage.Value);
		}
		else
		{
			tmp_OutputMessage = Localization.Get(message.Value);
		}

		// Keyboard text gets colored key names through the keyboard-owner check; joystick text
		// gets glyphs for that controller type.
		if(formatForButtonInput.Value)
		{
			//Joystick mapping
            if(!tmp_Setup.IsUsingJoystick())
			{
                tmp_OutputMessage = ButtonMappings.FormatTextKeyboardTutorial(tmp_OutputMessage, "76ff21", Singleton<JoystickMapper>.Instance.IsPrimaryKeyboadOwner(tmp_Setup.RewiredPlayer));
            }
			else
			{
				tmp_OutputMessage = ButtonMappings.FormatTextWithButtons(tmp_OutputMessage, tmp_Setup.RewiredControllerType);
			}
		}

		string tmp_ButtonMessage = string.Empty;

		//Only show button symbols if text is set and we are playing Japanese/Chinese localization
		if(!string.IsNullOrEmpty(buttonsOnlySymbols.Value))
		{
			if(Localization.language == "Japanese" || Localization.language == "Chinese")
				tmp_ButtonMessage = ButtonMappings.FormatTextWithButtons(buttonsOnlySymbols.Value, tmp_Setup.RewiredControllerType);
		}

		// With a button the state waits for the dialog callback to finish; without one it finishes
		// at once and leaves the dialog open.
		if(showButton.Value)
		{
			BaseMenuController<InGameMenuController>.Instance.ShowTutorialMessageDialog(tmp_OutputMessage, true, () => {
				Finish();
			}, tmp_ButtonMessage);
		}
		else
		{
			BaseMenuController<InGameMenuController>.Instance.ShowTutorialMessageDialog(tmp_OutputMessage, false, null, tmp_ButtonMessage);
			Finish();
		}
	}

}
