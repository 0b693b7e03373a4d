/*
 * Builds a localized task text for the main player and shows it in the task tip with progress
 * numbers. The keyboard variant is used when it is set and the player is not on a joystick, and
 * button placeholders can be swapped for device-specific text. A completed task also plays the
 * tutorial helper's objective-complete sound. The action finishes in the same call that enters it.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class ShowTask : FsmStateAction
{
    [HutongGames.PlayMaker.Tooltip("Localization Key")]
    [UIHint(UIHint.TextArea)]
    [LocalizedName]
    public FsmString message;
    [UIHint(UIHint.TextArea)]
    [LocalizedName]
    public FsmString keyboadMessage;
    public FsmString buttonsOnlyString;
    public FsmInt currentProgress;
    public FsmInt totalProgress;
    public FsmBool completed;
    [DefaultValue(Value = true)]
    [HutongGames.PlayMaker.Tooltip("Replace [A],[B] set with platform specific strings")]
    public FsmBool formatForButtonInput;

	public override void OnEnter()
	{

        string tmp_MessageToDisplay = null;

		PlayerSetup tmp_Setup = Singleton<MenuSelections>.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);

		//Replace parts of the text for keyboard only
		if(!string.IsNullOrEmpty(keyboadMessage.Value) && !tmp_Setup.IsUsingJoystick())
		{
			tmp_MessageToDisplay = Localization.Get(keyboadMessage.Value);
		}
		else
		{
			// Used for joystick players and whenever the keyboard key is empty.
			tmp_MessageToDisplay = Localization.Get(message.Value);
		}

		if(formatForButtonInput.Value)
		{
            if (!tmp_Setup.IsUsingJoystick())
            {
                // Keyboard formatting also depends on whether this player's input owns the primary
                // keyboard.
                tmp_MessageToDisplay = ButtonMappings.FormatTextKeyboardTutorial(tmp_MessageToDisplay, "76ff21", Singleton<JoystickMapper>.Instance.IsPrimaryKeyboadOwner(tmp_Setup.RewiredPlayer));
            }
			else
			{
				// Joystick formatting uses the player's controller type to pick the button text.
				tmp_MessageToDisplay = ButtonMappings.FormatTextWithButtons(tmp_MessageToDisplay, tmp_Setup.RewiredControllerType);
			}
		}

		string tmp_ButtonTextToDisplay = string.Empty;

		//Only show button symbols if text is set and we are playing Japanese/Chinese localization
		if(!string.IsNullOrEmpty(buttonsOnlyString.Value))
		{
			if(Localization.language == "Japanese" || Localization.language == "Chinese")
				tmp_ButtonTextToDisplay = ButtonMappings.FormatTextWithButtons(buttonsOnlyString.Value, tmp_Setup.RewiredControllerType);
		}


        // Progress and the completed flag are passed straight through from the FSM values, so the
        // task tip shows whatever numbers the state supplies.
        UIManager.Instance.uiGameplayManager.taskTip.Show(tmp_MessageToDisplay, currentProgress.Value, totalProgress.Value, completed.Value, tmp_ButtonTextToDisplay);

		//Play objective complete sound
        if(completed.Value)
		{
			// Reads the FSM variable named TutorialHelper, so the owning FSM must hold an object
			// with a TutorialHelper component whenever completed is true.
			TutorialHelper tmp_TutorialHelper = Fsm.GetFsmGameObject("TutorialHelper").Value.GetComponent<TutorialHelper>();
            Singleton<AudioManager>.Instance.PlaySound(tmp_TutorialHelper.objectiveComplete);
		}

		//Simply finish the state -> It should be a DO ONCE
		Finish();

	}

}
