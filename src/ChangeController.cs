/*
 * Changes who controls a player. It sets the new controller type on the player's setup, removes
 * the old controller and spawns a fresh one for the same player and character.
 */
using HutongGames.PlayMaker;

[ActionCategory("InputFrame")]
public class ChangeController : InputFrameFSMAction
{

	[UIHint(UIHint.Variable)]
	[RequiredField]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject target;
	[ObjectType(typeof(CharacterControllerType))]
	public FsmEnum controlledBy;

	public override void InputOnEnter()
	{
		BrawlerCharacterController targetCc = target.Value as BrawlerCharacterController;
		// Player and character are read before RemoveController, so they are still at hand for
		// spawning.
		Player player = targetCc.Player;
		BrawlerCharacter playerCharacter = targetCc.Character;
		player.PlayerSetup.ControlledBy = (CharacterControllerType)controlledBy.Value;
		GameplayController.Instance.RemoveController(targetCc);
		BrawlerCharacterController newController =  GameplayController.Instance.SpawnController(player, playerCharacter);
		// The FSM variable is repointed to the new controller so later actions act on it rather
		// than on the removed one.
		target.Value = newController;
		Finish();
	}
}
