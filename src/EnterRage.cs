/*
 * Rage activation. Entry is allowed only while rage is ready. On start it enters rage and clears
 * freeze, stun, grab, forces, recovery and air-special counts. It then restarts in idle if
 * grounded, or in a falling jump otherwise.
 */
using UnityEngine;
using System.Collections;

public class EnterRage : SimpleCustomMoveLogic
{
	public override void OnMoveStart (CurrentMoveInfo currentMove)
	{
		base.OnMoveStart (currentMove);
		_character.Controller.TryToEnterRage ();
		GameplayController.Instance.UnfreezeCharacter (_character);
		_character.StartComboBreaker ();
		if (_character.BehaviourState.IsStunned) {
			_character.Controller.ReleaseStun ();
		}
		_character.BehaviourState.ResetJumpVariables ();
		_character.BehaviourState.IsGrabbed = false;
		_character.ResetForces (true, true);
		_character.ResetRecovery ();
		_character.Movement.ResetAirSpecialMovesCount ();
		if (_character.Movement.State.IsGrounded) {
			_character.MovesHelper.Idle_Start ();
		}
		else {
			_character.MovesHelper.JumpFall_Start ();
		}
	}

	public override bool CustomEntryCondition (MoveInfo move)
	{
		bool value = _character.Controller.RageReady;
		if (!value) {
			// When entry is refused, the coroutine waits one frame and then shows the
			// not-enough-rage blink, but only if rage still has not been entered.
			_character.StartCoroutine (WaitForMoveStartCR ());
		}
		return value;
	}

	private IEnumerator WaitForMoveStartCR ()
	{
		yield return null;
		if (!_character.Controller.InRage) {
			_character.BlinkNotEnoughRage ();
		}
	}
}
