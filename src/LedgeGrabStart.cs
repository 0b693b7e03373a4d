/*
 * Starts a ledge grab. It occupies the ledge found in the movement state and flips the character
 * when it already faces the ledge's direction. On a moving anchor it snaps to the grab point at
 * once; otherwise a gameplay coroutine blends there over three frames, and AfterMoveUpdate keeps
 * it pinned only after that. Invincibility is granted only when the character has landed since its
 * last ledge grab. At end, the flag and offset pass to following ledge logic and the blend is
 * stopped.
 */
using System.Collections;
using UnityEngine;

public class LedgeGrabStart : SimpleCustomMoveLogic
{
	private GameplayCoroutine fadeCR;

	private const int FADE_FRAMES = 3;

	private bool enableInvincibility;

	private float grabPointOffsetX;

	private LedgeGrabAnchorPoint _ledge;

	private bool _desiredPositionReached;

	public static CustomMoveParameterDefinition[] GetEditorParameters()
	{
		return new CustomMoveParameterDefinition[1]
		{
			new CustomMoveParameterDefinition
			{
				name = "Ledge Anchor X Offset: ",
				type = CustomMoveParameterType.Float
			}
		};
	}

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		base.OnMoveStart(currentMove);
		// The offset is read once here and handed to a following hold in OnMoveEnd.
		grabPointOffsetX = currentMove.Move.GetCustomParameterAsFloat(0);
		base._character.Movement.ResetExternalForces(true, true);
		base._character.Movement.ResetMomentum();
		_ledge = base._character.Movement.State.LedgeGrabPoint;
		_ledge.OccupyLedge(base._character);
		if (base._character.DirectionSign == _ledge.direction)
		{
			base._character.Flip();
		}
		_desiredPositionReached = false;
		if (_ledge.MovingAnchor)
		{
			base._character.Movement.SetDesiredPosition(GetCharacterDesiredPosition());
			// Set at once here, while the non-moving case sets it only when the blend finishes, so
			// AfterMoveUpdate does not fight the blend.
			_desiredPositionReached = true;
		}
		else
		{
			fadeCR = GameplayController.Instance.StartGameplayCoroutine(FadePosition(base._character.Movement.CurrentPosition));
		}
		base._character.BehaviourState.ResetAvailableJumps(base._character);
		// Leaves one jump fewer than a full reset.
		base._character.BehaviourState.AvailableJumps--;
		// With LastLandedAt 12.0 and LastLedgeGrabAt 10.0 this is true. A second grab without
		// landing in between fails, because the grab time is raised below. The zero/zero case
		// covers a character that has neither landed nor grabbed yet.
		enableInvincibility = (base._character.Movement.LastLandedAt > base._character.Movement.LastLedgeGrabAt || (base._character.Movement.LastLandedAt == 0f && base._character.Movement.LastLedgeGrabAt == 0f));
		if (enableInvincibility)
		{
			base._character.SetInvincibleState(turnOn: true);
		}
		base._character.MovesHelper.JumpFall_Start();
		// This must come after the test above, which compares against the previous grab's time.
		base._character.Movement.LastLedgeGrabAt = GameplayController.Instance.GameplayTime;
		base._character.Movement.State.AirApexReached = true;
		// Marks the jump apex as already reached at the grab position.
		base._character.Movement.State.AirApexPosition = base._character.Movement.CurrentPosition;
	}

	public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
	{
		if (_desiredPositionReached)
		{
			base._character.Movement.SetDesiredPosition(GetCharacterDesiredPosition());
		}
	}

	public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
		if ((bool)nextMove)
		{
			ICustomMoveLogic customMoveLogic = base._character.MovesHelper.GetCustomMoveLogic(nextMove);
			if (customMoveLogic is LedgeGrabMove)
			{
				(customMoveLogic as LedgeGrabMove).enableInvincibility = enableInvincibility;
			}
			// A LedgeGrabMove next still gets its ledge freed, because the else belongs to this
			// hold test only.
			if (customMoveLogic is LedgeGrabHold)
			{
				LedgeGrabHold ledgeGrabHold = customMoveLogic as LedgeGrabHold;
				ledgeGrabHold.enableInvincibility = enableInvincibility;
				ledgeGrabHold.grabPointOffsetX = grabPointOffsetX;
			}
			else
			{
				FreeLedge();
			}
		}
		else
		{
			FreeLedge();
		}
		base._character.SetInvincibleState(turnOn: false);
		enableInvincibility = false;
		// Stops a blend cut short by an early move end, so it stops writing desired positions
		// after the move is over.
		if (fadeCR != null)
		{
			GameplayController.Instance.StopGameplayCoroutine(fadeCR);
			fadeCR = null;
		}
	}

	private Vector3 GetCharacterDesiredPosition()
	{
		return new Vector3(_ledge.GrabPosition.x + grabPointOffsetX * (float)base._character.DirectionSign, _ledge.GrabPosition.y, base._character.Movement.CurrentPosition.z);
	}

	private IEnumerator FadePosition(Vector3 start)
	{
		int timer = 0;
		while (timer < 3)
		{
			// Timer 0, 1 and 2 give blend fractions 1/3, 2/3 and 1. The target is recomputed each
			// step, so facing changes are followed.
			base._character.Movement.SetDesiredPosition(Vector3.Lerp(start, GetCharacterDesiredPosition(), (float)(timer + 1) / 3f));
			timer++;
			yield return null;
		}
		_desiredPositionReached = true;
		// Cleared so OnMoveEnd does not try to stop a coroutine that has already finished.
		fadeCR = null;
	}

	private void FreeLedge()
	{
		if (base._character.Movement.State.OnLedgeGrab)
		{
			base._character.Movement.State.LedgeGrabPoint.FreeLedge(base._character);
			base._character.Movement.State.OnLedgeGrab = false;
		}
	}
}
