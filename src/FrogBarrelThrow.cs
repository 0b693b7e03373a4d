/*
 * Move logic that throws the character the frog is carrying once a configured animation frame is
 * reached. Move start reads the frame, force and stun multiplier from the move's custom
 * parameters. On the throw frame the stick direction is shaped: it falls back to forward and up,
 * has at least 0.2 upward, and is never backward. Carry mode is then left and ThrowVictim applies
 * stun, a hurt move, a hit force and rage to the victim. Move end releases any victim still
 * carried and picks the next basic move.
 */
using System;
using UnityEngine;

/// <summary>
/// Custom move logic for throwing an enemy.
/// </summary>
public class FrogBarrelThrow : FrogBarrelMove
{
	private int frameToThrowCharacter;
	private float throwForce;
	private float stunTimeMultiplier;

	private MoveInfo _move;

	/// <summary>
	/// Rage the thrown character gains, passed to AddRageWhenTakingDamage.
	/// </summary>
	private const int RAGE_INTAKE_FOR_GETTING_THROWN = 8;
	/// <summary>
	/// Scales the horizontal part of the throw when the frog is not standing on ground.
	/// </summary>
	private const float HORIZONTAL_THROW_MULTIPLIER_IN_AIR = 0.3f;

	public static CustomMoveParameterDefinition[] GetEditorParameters()
	{
		return new[]
		{
			new CustomMoveParameterDefinition
			{
				name = "Throw Character At: ",
				type = CustomMoveParameterType.AnimationFrame
			},
			new CustomMoveParameterDefinition
			{
				name = "Throw Force: ",
				type = CustomMoveParameterType.Float
			},
			new CustomMoveParameterDefinition
			{
				name = "Stun Time Multiplier: ",
				type = CustomMoveParameterType.Float,
				defaultFloatValue = 1
			}
		};
	}

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		_move = currentMove.Move;

		// Indices 0 to 2 follow the order of GetEditorParameters.
		frameToThrowCharacter = _move.GetCustomParameterAsInt(0);
		throwForce = _move.GetCustomParameterAsFloat(1);
		stunTimeMultiplier = _move.GetCustomParameterAsFloat(2);
	}

	public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
	{
		// The throw happens on exactly one frame, so a frame that is skipped means no throw.
		if (currentMove.currentFrame == frameToThrowCharacter)
		{
			var inputDirection = new Vector2(_character.Controller.CurrentHorizontalInput, _character.Controller.CurrentVerticalInput);
			inputDirection.Normalize();

			// Unity's Normalize leaves a zero vector at zero, so no input lands here and becomes
			// forward and up, e.g. facing right gives (1, 1), normalized to about (0.71, 0.71).
			if (inputDirection.sqrMagnitude == 0)
			{
				inputDirection = new Vector2(fCharacter.DirectionSign, 1);
				inputDirection.Normalize();
			}

			// The victim can't be thrown downwards
			inputDirection.y = Mathf.Max(0.2f, inputDirection.y);


			// the victim is not allowed to be thrown backwards
			if ((inputDirection.x > 0) != _character.IsFacingRight)
			{
				// Backward input becomes a straight upward throw, e.g. (-0.98, 0.2) becomes (0,
				// 0.2), which is not renormalized here.
				inputDirection.x = 0;
			}

			// Rotation from the throw direction to the frog's facing axis, whose z angle is passed
			// on to pick the hurt move.
			var angle = Quaternion.FromToRotation(inputDirection, new Vector3(_character.DirectionSign, 0, 0));

			var carryingCharacter = fCharacter.CarryingCharacter;
			if (carryingCharacter)
			{
				// Carry mode is left before the throw so the victim is released before forces are
				// applied to it.
				fCharacter.ExitCarryMode(false);

				ThrowVictim(inputDirection, angle, carryingCharacter);

				carryingCharacter = null;
			}
		}
	}

	protected virtual void ThrowVictim(Vector2 inputDirection, Quaternion angle, BrawlerCharacter bc)
	{
		// The dot with down is negative for upward throws, e.g. straight up gives -1, so
		// verticalForce is throwForce minus gravity, and that value sets the stun time.
		var dot = Vector2.Dot(inputDirection.normalized, Vector2.down);
		var verticalForce = throwForce + dot * GameplayController.GAMEPLAY_CONFIG.gravity;
		bc.Controller.SetStunTime(Hit.StunTime(verticalForce, 1) * stunTimeMultiplier * GameplayController.InputDeltaTime);

		var hurtMove = BrawlerCharacterController.GetHurtBasicMove(angle.eulerAngles.z, throwForce, inputDirection.y >= 0 ? 1 : -1, bc);

		bc.MovesHelper.Hurt_Start(hurtMove);

		// In the air the horizontal part is cut to 30 percent, e.g. (0.8, 0.6) becomes (0.24,
		// 0.6).
		if (!fCharacter.Movement.State.IsCollidingBelow)
		{
			inputDirection = new Vector2(inputDirection.x * HORIZONTAL_THROW_MULTIPLIER_IN_AIR, inputDirection.y);
		}

		bc.Controller.AddHitForce(inputDirection, throwForce, true);

		var hit = new Hit();
		hit.OwnerMove = _move;

		// The throw is wrapped in a Hit owned by this move so the victim's stale-hit and rage
		// handling can see it.
		bc.Controller.CacheStaleHit(hit);
		bc.Controller.AddRageWhenTakingDamage(RAGE_INTAKE_FOR_GETTING_THROWN, hit);

		//the character will get boosted max initial velocity in the air(the character will reach max velocity in apex mode)
		bc.Movement.State.AirApexReached = false;
	}

	public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
		base.OnMoveEnd(oldMove, nextMove);

		// This covers a move that ends before the throw frame while still carrying someone.
		var carryingCharacter = fCharacter.CarryingCharacter;
		if (carryingCharacter)
		{
			fCharacter.ExitCarryMode(false);
		}

		if (fCharacter.BehaviourState.IsJumping)
		{
			// An airborne frog keeps exactly one jump after a throw.
			fCharacter.BehaviourState.AvailableJumps = 1;
		}

		var fMovesHelper = (FrogMovesHelper)this._character.MovesHelper;

		// Picks the next basic move instead of forcing idle.
		fMovesHelper.PlayAppropriateBasicMove();
	}
}
