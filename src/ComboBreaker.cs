/*
 * Lets a character spend its combo breaker to escape a combo. Entry requires it to be ready, with
 * no rage active or ready. Starting the move clears rage, freeze, stun, grab, forces and recovery,
 * then restarts idle or fall. Ending grants timed invincibility.
 */
using UnityEngine;

public class ComboBreaker : SimpleCustomMoveLogic {

	public override bool CustomEntryCondition (MoveInfo move) {
		// This is refused while in rage or while rage is ready, even if the breaker itself is
		// ready.
		return ( !_character.Controller.InRage && _character.Controller.ComboBreakerReady && !_character.Controller.RageReady);
	}

	public override void OnMoveStart (CurrentMoveInfo currentMove) {
		// Removes the whole current rage amount.
		_character.Controller.RemoveRage(_character.Controller.Rage, false);
		GameplayController.Instance.UnfreezeCharacter(_character);
		_character.StartComboBreaker();
		if(_character.BehaviourState.IsStunned) {
			_character.Controller.ReleaseStun();
		}
		_character.BehaviourState.ResetJumpVariables();
		_character.BehaviourState.IsGrabbed = false;
		_character.ResetForces(true, true);
		_character.ResetRecovery();
		_character.Movement.ResetAirSpecialMovesCount();
		if(_character.Movement.State.IsGrounded) {
			_character.MovesHelper.Idle_Start();
		}else {
			_character.MovesHelper.JumpFall_Start();
		}
	}

	public override void OnMoveEnd (MoveInfo oldMove, MoveInfo nextMove) {
		// Invincibility lasts the configured combo-breaker time plus CurrentMove's length in
		// seconds. Example: 60 frames at 60 fps adds 1 s.
		_character.SetInvicibleTimed(GameplayController.GAMEPLAY_CONFIG.hitOptions.comboBreakerInvincibilityTime + (((float)_character.CurrentMove.totalFrames) / (float)EntryPoint.PRELOADED_CONFIG.fps));
	}
}
