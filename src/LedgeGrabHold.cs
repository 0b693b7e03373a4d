/*
 * Keeps a character pinned to a ledge while the hold move plays, optionally invincible until a
 * chosen animation frame. OnMoveStart reads that frame and caches the ledge point from the
 * movement state. AfterMoveUpdate then sets the desired position on every update. OnMoveEnd frees
 * the ledge unless the next move's logic is another hold, then clears invincibility. It hands the
 * earlier invincibility flag to a following LedgeGrabMove or LedgeGrabHold, and the offset only to
 * a hold. The two public fields are written by the preceding ledge move before this one starts.
 */
using UnityEngine;

public class LedgeGrabHold : SimpleCustomMoveLogic
{
	public bool enableInvincibility;

	public float grabPointOffsetX;

	private int invincibilityEndFrame;

	private LedgeGrabAnchorPoint _ledge;

	public static CustomMoveParameterDefinition[] GetEditorParameters()
	{
		return new CustomMoveParameterDefinition[1]
		{
			new CustomMoveParameterDefinition
			{
				name = "Invincibility End At: ",
				type = CustomMoveParameterType.AnimationFrame
			}
		};
	}

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		base.OnMoveStart(currentMove);
		// A value of zero or less never ends invincibility by frame, because the check in
		// BeforeMoveUpdate needs a positive frame; only OnMoveEnd switches it off then.
		invincibilityEndFrame = currentMove.Move.GetCustomParameterAsInt(0);
		if (enableInvincibility)
		{
			base._character.SetInvincibleState(turnOn: true);
		}
		_ledge = base._character.Movement.State.LedgeGrabPoint;
	}

	public override void BeforeMoveUpdate(CurrentMoveInfo currentMove)
	{
		if (invincibilityEndFrame > 0 && currentMove.currentFrame == invincibilityEndFrame)
		{
			base._character.SetInvincibleState(turnOn: false);
		}
	}

	public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
	{
		base._character.Movement.SetDesiredPosition(GetCharacterDesiredPosition());
	}

	private void FreeLedge()
	{
		// The guard makes a second call a no-op once the ledge has been released.
		if (base._character.Movement.State.OnLedgeGrab)
		{
			base._character.Movement.State.LedgeGrabPoint.FreeLedge(base._character);
			base._character.Movement.State.OnLedgeGrab = false;
		}
	}

	public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
		// The ledge is kept when the next move is another ledge hold, and released on every other exit.
		ICustomMoveLogic customMoveLogic = (bool)nextMove ? base._character.MovesHelper.GetCustomMoveLogic(nextMove) : null;
		if (!(customMoveLogic is LedgeGrabHold))
		{
			FreeLedge();
		}
		// Captured before the flag is cleared below, so the next move gets this grab's value
		// rather than false.
		bool passOnInvincibility = enableInvincibility;
		base._character.SetInvincibleState(turnOn: false);
		enableInvincibility = false;
		// Passes the flag on after clearing it above, so a follow-up ledge move inherits
		// whether this grab was invincible.
		if (customMoveLogic is LedgeGrabMove)
		{
			(customMoveLogic as LedgeGrabMove).enableInvincibility = passOnInvincibility;
		}
		else if (customMoveLogic is LedgeGrabHold)
		{
			(customMoveLogic as LedgeGrabHold).enableInvincibility = passOnInvincibility;
			(customMoveLogic as LedgeGrabHold).grabPointOffsetX = grabPointOffsetX;
		}
	}

	private Vector3 GetCharacterDesiredPosition()
	{
		// X is offset away from the grab point by facing. With grab X 4, offset 0.5 and
		// DirectionSign -1 this gives 3.5; Y is the grab Y, and Z keeps the current depth.
		return new Vector3(_ledge.GrabPosition.x + grabPointOffsetX * (float)base._character.DirectionSign, _ledge.GrabPosition.y, base._character.Movement.CurrentPosition.z);
	}
}
