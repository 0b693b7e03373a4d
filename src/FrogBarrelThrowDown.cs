/*
 * Grab-derived move that turns the character the frog is carrying into a normal grab victim and
 * carries it through the throw-down animation. Move start leaves carry mode, marks the victim as
 * jumping, sets it as the controller's GrabVictim, and only then runs the base grab start, which
 * subscribes to the victim's events and finds its hitboxes. Each frame PositionVictim moves the
 * victim with the frog's grab point. The victim is released on the configured frame when auto
 * release is set. Damage taken by the victim does not end this grab.
 */
using System;
using UnityEngine;

/// <summary>
/// This class inherits the Grab class to manage the throwing logic. When the frog grabs another character,
/// he waits until releaseCharacterAtFrame frame is reached to throw (release) the enemy.
/// </summary>
public class FrogBarrelThrowDown : Grab
{
	private FrogCharacter fCharacter;

	/// <summary>
	/// Read from custom parameter 7, which in this class means rotation and not the base class's
	/// skip-entry flag.
	/// </summary>
	private bool rotateAfterVictimPoint = false;

	/// <summary>
	/// Offset from the victim's root hitbox to its movement position, captured once at move start
	/// and added to every target position.
	/// </summary>
	private Vector3 initialRootBoneOffset;

	private MoveInfo _moveInfo;
	private const int RAGE_INTAKE_FOR_GETTING_THROWN = 8;

	public static CustomMoveParameterDefinition[] GetEditorParameters()
	{
		return new[]
		{
			new CustomMoveParameterDefinition
			{
				name = "Release Character At: ",
				type = CustomMoveParameterType.AnimationFrame
			},
			new CustomMoveParameterDefinition
			{
				name = "Align Character: ",
				type = CustomMoveParameterType.Boolean
			},
			new CustomMoveParameterDefinition
			{
				name = "Flip: ",
				type = CustomMoveParameterType.Boolean
			},
			new CustomMoveParameterDefinition
			{
				name = "Auto Release Character: ",
				type = CustomMoveParameterType.Boolean
			},
			new CustomMoveParameterDefinition
			{
				name = "Check Raycast with Ground",
				type = CustomMoveParameterType.Boolean,
				defaultBoolValue = false
			},
			new CustomMoveParameterDefinition
			{
				name = "Raycast should Collide",
				type = CustomMoveParameterType.Boolean,
				defaultBoolValue = false
			},
			new CustomMoveParameterDefinition
			{
				name = "Raycast position in front of Character",
				type = CustomMoveParameterType.Float
			},
			new CustomMoveParameterDefinition
			{
				name = "Rotate after Victim Point: ",
				type = CustomMoveParameterType.Boolean
			}
		};
	}

	public override void Initialize(BrawlerCharacter bcc)
	{
		base.Initialize(bcc);
		fCharacter = _character as FrogCharacter;
	}

	public override bool CustomEntryCondition(MoveInfo move)
	{
		// Overrides the base check, so entry depends on carrying and not on a possible grab
		// victim.
		return fCharacter.IsCarryingCharacter && !victimFallen && TestRayCastCollision(move);
	}

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		var victim = fCharacter.CarryingCharacter;
		fCharacter.ExitCarryMode(false);
		victim.BehaviourState.ResetAvailableJumps(victim);
		victim.BehaviourState.IsJumping = true;
		// GrabVictim must be set before base.OnMoveStart, which reads it to register events and
		// find the victim's root hitbox.
		_character.Controller.GrabVictim = victim;

		rotateAfterVictimPoint = currentMove.Move.GetCustomParameterAsBool(7);

		base.OnMoveStart(currentMove);

		// victimRoot is assigned by the base start, so this must come after it.
		initialRootBoneOffset = victim.Movement.CurrentPosition - victimRoot.position;

		// The thrown character gains rage
		var hit = new Hit();
		hit.OwnerMove = currentMove.Move;
		victim.Controller.CacheStaleHit(hit);
		victim.Controller.AddRageWhenTakingDamage(RAGE_INTAKE_FOR_GETTING_THROWN, hit);
	}

	/// <summary>
	/// Left empty so damage to the victim never ends this grab, unlike the base handler.
	/// </summary>
	protected override void Victim_OnDamageChanged(DamageReceiver arg1, int arg2)
	{
	}


	/// <summary>
	/// Called every frame; the victim's movement target changes only on input frames, while its
	/// root transform follows the grab point on every frame.
	/// </summary>
	protected void PositionVictim(bool inputFrame)
	{
		if (victimRoot != null && _character.Controller.GrabVictim != null)
		{
			if (inputFrame)
			{
				// The frog's target height is the floor for the victim's target.
				var y = fCharacter.Movement.DesiredPosition.y;

				// The victim should not penetrate the ground
				Vector3 target = victimPoint.position + (fCharacter.Movement.DesiredPosition - fCharacter.Movement.CurrentPosition) + initialRootBoneOffset;
				target.y = Math.Max(y, target.y);

				_character.Controller.GrabVictim.Movement.SetDesiredPosition(target);
			}

			Vector3 victimPosition = victimPoint.position;
			victimRoot.position = victimPosition;

			// Without this flag only the position follows the grab point, not its rotation.
			if (rotateAfterVictimPoint) victimRoot.rotation = victimPoint.rotation;

			// Victims that do not flip by mirroring are turned 180 degrees about x and y when the
			// frog faces left.
			if (!_character.Controller.GrabVictim.CharacterInfo.flipByMirroring &&
			    !fCharacter.IsFacingRight)
				victimRoot.rotation *= Quaternion.Euler(180f, 180f, 0);
		}
	}

	public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
	{
		// Unlike the base class, the victim is not pulled to the point here, since PositionVictim
		// already does that every frame.
		if (_character.Controller.GrabVictim != null && autoReleaseCharacter && currentMove.currentFrame == releaseCharacterAtFrame)
		{
			ExitGrab();
		}
	}

	public override void UpdateEveryFrame(CurrentMoveInfo currentMove, bool inputFrame)
	{
		PositionVictim(inputFrame);
	}

	public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
		base.OnMoveEnd(oldMove, nextMove);
		// Forces idle after the base clean-up instead of leaving the next basic move open.
		_character.MovesHelper.Idle_Start();
	}
}
