/*
 * On the input frame, asks the entry point to load the main menu. The action does not call Finish.
 */
using HutongGames.PlayMaker;


public class QuitToMainMenu : InputFrameFSMAction
{
	public override void InputOnEnter()
	{
        EntryPoint.Instance.LoadMainMenu(false);
	}
}
