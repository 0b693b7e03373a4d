/*
 * Generic grab move that holds the controller's GrabVictim at this character's grab point and lets
 * go when the grab breaks or finishes. Entry needs a possible victim, a victim that has not
 * fallen, and an optional ground raycast test. OnMoveStart subscribes to damage, freeze,
 * combo-breaker and grabbed events on both characters, then flips, marks and locates the victim.
 * BeforeMoveUpdate tests on hit frames whether the victim would fall. AfterMoveUpdate either
 * auto-releases or keeps the victim at the point. ExitGrab undoes all of this, and OnMoveEnd calls
 * it unless the next move is another grab or a frog barrel throw.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// This class manages grabbing a victim and breaking out of the grab.
/// The class is not attached to a specific character.
/// </summary>
public class Grab : CustomMoveLogic
{
	/// <summary>
	/// Frame from custom parameter 0 at which an auto-release grab lets go.
	/// </summary>
	protected int releaseCharacterAtFrame;
	/// <summary>
	/// Grab point hitbox transform on the grabber.
	/// </summary>
	protected Transform victimPoint;
	/// <summary>
	/// Root hitbox transform on the victim, cleared by ExitGrab.
	/// </summary>
	protected Transform victimRoot;
	/// <summary>
	/// Guards against subscribing twice; ExitGrab resets it so the next grab subscribes again.
	/// </summary>
	private bool eventsRegistered = false;


	/// <summary>
	/// Set when a hit-frame check finds the victim not grounded, which then blocks entry.
	/// </summary>
	protected bool victimFallen = false;

	protected bool autoReleaseCharacter = false;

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
				name = "Skip CustomEntryCondition",
				type = CustomMoveParameterType.Boolean,
				defaultBoolValue = false
			}
		};
	}

	public override bool CustomEntryCondition(MoveInfo move)
	{
		// With parameter 7 set, only the raycast test decides entry.
		if (move.GetCustomParameterAsBool(7))
			return TestRayCastCollision(move);
		return CanGrabVictim(_character) && !victimFallen && TestRayCastCollision(move);
	}

	private bool _checkRaycastWithGround;
	private bool _raycastShouldCollide;
	private float _raycastDistanceInFront;
	public float raycastCheckRayLength = 1.0f;
	/// <summary>
	/// Without the ground check it always passes; with it, a downward ray decides, and the result
	/// is inverted unless "should collide" is set.
	/// </summary>
	protected bool TestRayCastCollision(MoveInfo move)
	{
		_checkRaycastWithGround = move.GetCustomParameterAsBool(4);
		if (_checkRaycastWithGround)
		{
			_raycastShouldCollide = move.GetCustomParameterAsBool(5);
			_raycastDistanceInFront = move.GetCustomParameterAsFloat(6);

			// Ray starts half a unit above the character's position at z 0, pushed forward along
			// transform.forward by the configured distance.
			Vector3 characterPosition = new Vector3(
				_character.Movement.CurrentPosition.x,
				_character.Movement.CurrentPosition.y + 0.5f,
				0.0f) + _character.transform.forward * _raycastDistanceInFront;

			RaycastHit hit;
			LayerMask mask = GameplayController.GAMEPLAY_CONFIG.groundLayerMask;

			if (NordevexTools.Raycast(characterPosition, Vector2.down, raycastCheckRayLength, mask, out hit, Color.cyan))
			{
				return _raycastShouldCollide;
			}
			else
			{
				return !_raycastShouldCollide;
			}
		}

		return true;
	}

	/// <summary>
	/// Needs a possible victim and an ungrabbed grabber, and refuses when that victim is a frog
	/// that itself has a possible grab victim.
	/// </summary>
	public static bool CanGrabVictim(BrawlerCharacter grabber)
	{
		if (grabber.Controller.PossibleGrabVictim != null && !grabber.BehaviourState.IsGrabbed)
		{
			FrogCharacter grabberFrogCharacter = grabber.Controller.PossibleGrabVictim as FrogCharacter;
			if (grabberFrogCharacter != null && grabberFrogCharacter.Controller.PossibleGrabVictim != null)
				return false;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Frame of the last grab hit start, used so damage dealt by the grab itself does not break it.
	/// </summary>
	private int lastGrabHitFrame = -1;
	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		// The victim's events are subscribed here, so GrabVictim must be set before this start
		// runs.
		if (!eventsRegistered)
		{
			_character.Controller.OnDamageChanged += Controller_OnDamageChanged;

			_character.Controller.GrabVictim.Controller.OnDamageChanged += Victim_OnDamageChanged;
			_character.Controller.GrabVictim.OnCharacterFrozen += GrabVictim_OnCharacterFrozen;
			_character.Controller.GrabVictim.OnComboBreakerPerformed += OnVictimComboBreakerPerformed;
			_character.Controller.GrabVictim.OnCharacterGrabbed += OnVictimGrabbed;
			
			_character.OnComboBreakerPerformed += OnComboBreakerPerformed;
			_character.OnCharacterFrozen += _character_OnCharacterFrozen;
			_character.OnCharacterGrabbed += _character_OnCharacterGrabbed;

			eventsRegistered = true;
		}
		
		releaseCharacterAtFrame = currentMove.Move.GetCustomParameterAsInt(0);
		
		var alignCharacter = currentMove.Move.GetCustomParameterAsBool(1);
		var shouldFlip = currentMove.Move.GetCustomParameterAsBool(2);
		autoReleaseCharacter = currentMove.Move.GetCustomParameterAsBool(3);

		victimFallen = false;

		if (shouldFlip) _character.Flip();

		if (alignCharacter)
		{
			// If both face the same way, the victim is flipped so the two face each other.
			if (_character.IsFacingRight == _character.Controller.GrabVictim.IsFacingRight)
			{
				_character.Controller.GrabVictim.Flip();
			}
		}

		_character.Controller.GrabVictim.SetGrabbedState(true, _character);
		_character.Controller.GrabVictim.Movement.ResetExternalForces(true, true);
		victimPoint = _character.HitBoxesScript.GetHitbox(BodyPart.grabPointVictim).position;
		// Both transforms are read after any flips so they match the current facing.
		victimRoot = _character.Controller.GrabVictim.HitBoxesScript.GetHitbox(BodyPart.root).position;

		// if victim character is not flipped by mirroring, we need to mirror his root in local scale
		if (!_character.Controller.GrabVictim.CharacterInfo.flipByMirroring && !_character.Controller.GrabVictim.IsFacingRight)
		{
			// Mirrors the victim's root via a negative x scale; ExitGrab sets it back to positive.
			_character.Controller.GrabVictim.charRoot.localScale = new Vector3(
				-Mathf.Abs(_character.Controller.GrabVictim.charRoot.localScale.x),
				_character.Controller.GrabVictim.charRoot.localScale.y,
				_character.Controller.GrabVictim.charRoot.localScale.z);
		}

		// Base start runs last, after the victim is set up.
		base.OnMoveStart(currentMove);
	}

	/// <summary>
	/// Being grabbed oneself ends this grab and kills the grabbing move.
	/// </summary>
	private void _character_OnCharacterGrabbed(BrawlerCharacter obj)
	{
		ExitGrab();
		_character.KillCurrentMove();
	}

	private void OnVictimGrabbed(BrawlerCharacter newGrabber)
	{
		// A grab by this same character is ignored; another grabber steals the victim and ends
		// this grab.
		if (newGrabber != _character)
		{
			ExitGrab();
			_character.KillCurrentMove();
			AchievementsManager.CheckGrabOpponentStolenAchievement(_character, newGrabber);
		}
	}

	private void OnComboBreakerPerformed()
	{
		ExitGrab();
		_character.KillCurrentMove();
	}

	private void OnVictimComboBreakerPerformed()
	{
		OnComboBreakerPerformed();
	}

	private void GrabVictim_OnCharacterFrozen()
	{
		ExitGrab();
		_character.KillCurrentMove();
	}

	private void _character_OnCharacterFrozen()
	{
		ExitGrab();
		_character.KillCurrentMove();
	}

	protected virtual void Victim_OnDamageChanged(DamageReceiver arg1, int arg2)
	{
		// w/o this the grab will break down
		// mind the interaction with the class "Hit"
		if (!_character.CurrentMove.Move || _character.CurrentMove.currentFrame != lastGrabHitFrame)
		{
			ExitGrab();
			_character.KillCurrentMove();
		}
	}

	private void Controller_OnDamageChanged(DamageReceiver arg1, int arg2)
	{
		ExitGrab();
		_character.KillCurrentMove();
	}

	public override void BeforeMoveUpdate(CurrentMoveInfo currentMove)
	{
		if (_character.Controller.GrabVictim != null)
		{
			// Runs only on the first active frame of each hit in the move.
			for (int i = 0; i < currentMove.Move.hits.Length; i++)
			{
				if (currentMove.currentFrame == currentMove.Move.hits[i].activeFramesBegin)
				{
					lastGrabHitFrame = currentMove.currentFrame;

					// Gravity scaled by the victim's weight and by InputDeltaTime squared, giving
					// one frame's fall distance for the ground test.
					var upwardForce = Vector3.up * GameplayController.GAMEPLAY_CONFIG.gravity *
					                  _character.Controller.GrabVictim.CharacterInfo.physics.weight *
					                  GameplayController.InputDeltaTime * GameplayController.InputDeltaTime;

					// Collision state is reset first so the test starts from the victim's current
					// bounds.
					_character.Controller.GrabVictim.Movement.State.Reset(
						_character.Controller.GrabVictim.Movement.BoxCollider.bounds,
						_character.Controller.GrabVictim.Movement.PhysicsOptions.skinWidth);


					// we temporarily simulate the effects of gravity on our "target victim" in order to
					// detect if we already stand on ground, or if we are falling.
					_character.Controller.GrabVictim.Movement.DownCollisions(ref upwardForce);

					// A victim not grounded after the test is treated as fallen, which blocks
					// further entry until a new grab resets the flag.
					if (!_character.Controller.GrabVictim.Movement.State.IsGrounded)
					{
						// if we are falling, the move logic for falling is interrupted.
						victimFallen = true;

						// we clear the stored moves,
						// so that the victim doesn't jump up to special move right after landing
						_character.ClearStoredMoves();
					}
				}
			}
		}
	}

	public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
	{
		if (_character.Controller.GrabVictim != null)
		{
			// Base update and the victim handling run only while a victim is held.
			base.AfterMoveUpdate(currentMove);

			// On the release frame the victim is let go instead of being positioned.
			if (autoReleaseCharacter && currentMove.currentFrame == releaseCharacterAtFrame)
			{
				ExitGrab();
			}
			else
			{
				KeepVictimAtPoint();
			}
		}
	}

	public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
		// The grab carries on into a following grab or frog barrel throw; any other next move, or
		// none, releases the victim.
		if (nextMove == null ||
			(nextMove.customMoveType != GRAB
			 && nextMove.customMoveType != FROG_BARREL_THROW))
		{
			if (_character.Controller.GrabVictim != null)
			{
				// No next move is treated as the grab move having been killed.
				ExitGrab(oldMove, nextMove == null);
			}
		}
	}

	protected virtual void ExitGrab(MoveInfo endedGrabMove = null, bool moveWasKilled = false)
	{
		// Every handler added in OnMoveStart is removed here before the victim's state is reset.
		BrawlerCharacter grabbedCharacter = _character.Controller.GrabVictim;

		grabbedCharacter.Controller.OnDamageChanged -= Victim_OnDamageChanged;
		grabbedCharacter.OnCharacterFrozen -= GrabVictim_OnCharacterFrozen;
		grabbedCharacter.OnComboBreakerPerformed -= OnVictimComboBreakerPerformed;
		grabbedCharacter.OnCharacterGrabbed -= OnVictimGrabbed;

		_character.Controller.OnDamageChanged -= Controller_OnDamageChanged;
		_character.OnCharacterGrabbed -= _character_OnCharacterGrabbed;
		_character.OnCharacterFrozen -= _character_OnCharacterFrozen;
		_character.OnComboBreakerPerformed -= OnComboBreakerPerformed;

		// Target position is captured before any kill, with z flattened to 0.
		Vector3 pos = _character.Controller.GrabVictim.Movement.DesiredPosition;
		pos.z = 0;

		// Kill victims current move if he is not in his combo breaker
		if (grabbedCharacter.CurrentMove.Move && ShouldKillGrabbedCurrentMove(grabbedCharacter, endedGrabMove, moveWasKilled))
		{
			_character.Controller.GrabVictim.KillCurrentMove();
		}

		_character.Controller.GrabVictim.Movement.SetPosition(pos);
		// Ground and edge flags are cleared so the victim starts airborne and not attached to a
		// platform edge.
		_character.Controller.GrabVictim.Movement.State.OnPlatformEdgeLeft = false;
		_character.Controller.GrabVictim.Movement.State.OnPlatformEdgeRight = false;
		_character.Controller.GrabVictim.Movement.State.IsCollidingBelow = false;
		_character.Controller.GrabVictim.Movement.State.WasGroundedLastFrame = false;
		_character.Controller.GrabVictim.BehaviourState.ResetJumpVariables();
		_character.Controller.GrabVictim.BehaviourState.Reset(_character.Controller.GrabVictim);

		_character.Controller.GrabVictim.SetGrabbedState(false, _character);
		// Position is set again after the grabbed state is cleared, keeping x and y but forcing z
		// to 0.
		_character.Controller.GrabVictim.Movement.SetPosition(new Vector3(_character.Controller.GrabVictim.Movement.CurrentPosition.x, _character.Controller.GrabVictim.Movement.CurrentPosition.y, 0));

		// if character was flipped in a grab, let's undo this.
		if (!_character.Controller.GrabVictim.CharacterInfo.flipByMirroring)
		{
			_character.Controller.GrabVictim.charRoot.localScale = new Vector3(
				Mathf.Abs(_character.Controller.GrabVictim.charRoot.localScale.x),
				_character.Controller.GrabVictim.charRoot.localScale.y,
				_character.Controller.GrabVictim.charRoot.localScale.z);
		}

		// Clearing GrabVictim ends the grab; later calls reading it without a null check would
		// then fail.
		_character.Controller.GrabVictim = null;
		_character.ClearStoredMoves();

		victimRoot = null;

		eventsRegistered = false;
		victimFallen = false;
	}

	private bool ShouldKillGrabbedCurrentMove(BrawlerCharacter grabVictim, MoveInfo grabMoveInfo, bool moveWasKilled)
	{
		// With no ended move given, the current move is used.
		MoveInfo grabMove = grabMoveInfo ?? _character.CurrentMove.Move;

		if (grabVictim.CurrentMove.Move.comboBreaker)
		{
			return false;
		}

		// A killed grab kills any non-combo-breaker move of the victim.
		if (moveWasKilled)
		{
			return true;
		}

		// The first override whose move name matches, either directly or as a move for the
		// victim's character id, decides via dontKillMoveOnGrabEnd; with no match the move is
		// killed.
		if (grabMove.opponentOverride != null)
		{
			for (int i = 0; i < grabMove.opponentOverride.Length; i++)
			{
				if (grabMove.opponentOverride[i].move.moveName == grabVictim.CurrentMove.Move.moveName)
				{
					return !grabMove.opponentOverride[i].dontKillMoveOnGrabEnd;
				}

				for (int j = 0; j < grabMove.opponentOverride[i].characterSpecificMoves.Length; j++)
				{
					if (grabMove.opponentOverride[i].characterSpecificMoves[j].characterId
						== grabVictim.Player.PlayerSetup.CharacterId
						&& grabMove.opponentOverride[i].characterSpecificMoves[j].move.moveName == grabVictim.CurrentMove.Move.moveName)
					{
						return !grabMove.opponentOverride[i].dontKillMoveOnGrabEnd;
					}
				}
			}
		}

		return true;
	}

	protected virtual void KeepVictimAtPoint()
	{
		if (victimRoot != null && _character.Controller.GrabVictim != null)
		{
			var y = _character.Movement.DesiredPosition.y;

			// The victim's offset from its root is kept, so the root lands on the grab point; e.g.
			// root 0.5 below the position puts the position 0.5 above the point.
			var diff = _character.Controller.GrabVictim.Movement.CurrentPosition - victimRoot.position;

			// The victim should not penetrate the ground
			Vector3 target = victimPoint.position + diff;
			// The grabber's own target height is the lowest the victim may be placed.
			target.y = Math.Max(y, target.y);

			_character.Controller.GrabVictim.Movement.SetPosition(target, true);
		}
	}
}
