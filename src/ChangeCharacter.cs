/*
	Changes the character of a given player
*/
using System.Collections;
using HutongGames.PlayMaker;

[ActionCategory("InputFrame")]
public class ChangeCharacter : InputFrameFSMAction
{
	[RequiredField]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject player;
	[RequiredField]
	public FsmString character;

	public override void InputOnEnter()
	{
		// Finish is left to the coroutine, so the action stays active until the character swap
		// completes. Meanwhile the base class keeps calling the empty InputOnUpdate.
		StartCoroutine(InputOnEnterCR());
	}

	IEnumerator InputOnEnterCR()
	{
		BrawlerCharacterController bcc = player.Value as BrawlerCharacterController;

		// Waits for GameModeHandler to finish swapping the character for this player's index.
		yield return StartCoroutine(GameModeHandler.Instance.SetCharacterForPlayer(bcc.Player.index, character.Value, 0));
		Finish();
	}
}
