/*
 * Stores the lowest-numbered of eight player slots that is playing under human control into the
 * FSM variable, then finishes whether or not a slot was found.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class SetPlayingPlayerIndex : InputFrameFSMAction
{

	[RequiredField]
	[UIHint(UIHint.Variable)]
	public FsmInt playerIndexVariable;

	public override void InputOnEnter()
	{
		for(int i = 0; i < 8; i++)
		{
			PlayerSetup tmp_Setup = Singleton<MenuSelections>.Instance.GetPlayerSetup(i);

			//We don't want AI characters for the tutorial
			if(tmp_Setup.IsPlaying && tmp_Setup.ControlledBy == CharacterControllerType.Player)
			{
				playerIndexVariable.Value = i;
				Finish();
				return;
			}
		}

		// Reached only when no slot matches; the variable keeps whatever value it had before.
		Debug.LogWarning("No playing player found");
		Finish();
		return;
	}

}
