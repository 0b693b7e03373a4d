/*
 * Marks the main player's setup as ready at character select, equips their items from saved
 * progress and writes their index into an FSM int variable.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("Misc")]
public class SetMainPlayerId : InputFrameFSMAction
{
	[RequiredField]
	[UIHint(UIHint.Variable)]
	public FsmInt playerIndexVariable;

	public override void InputOnEnter()
	{
		int controllerIndex = BaseMenuView.mainPlayerIndex;
		// The debug skip-tutorials flag forces slot 0 regardless of the menu's main player.
		if(GameplayController.DEBUG.debugSkipMenuTutorials)
		{
			controllerIndex = 0;
		}
		PlayerSetup setup = Singleton<MenuSelections>.Instance.GetPlayerSetup(controllerIndex);
		setup.LobbyStatus = PlayerLobbyStatus.CharacterSelectReady;
		setup.SetPlayerEquippedItemsFromProgress();

		playerIndexVariable.Value = controllerIndex;

		Finish();
	}
}
