/*
 * A Frog brawler that can carry a grabbed character; while carrying, its run speed, idle move and
 * move set are swapped. EnterCarryMode marks the victim as grabbed and subscribes to hit, fallout,
 * freeze, grab and combo-breaker events on both characters. Each of those handlers ends the carry
 * through ExitCarryMode, which removes the same handlers, restores the victim's state and facing,
 * and resets the move set. While carrying, DoUpdate keeps the victim at the frog's grab point, and
 * on input frames it counts a timer that, past a timeout, drains rage or ends the carry.
 */
using System;
using UnityEngine;
using System.Linq;

public class FrogCharacter : BrawlerCharacter {

	[HideInInspector]
	public BrawlerCharacter carryingCharacter;

	public float GrabThrowTimer {
		get {
			return grabThrowTimer;
		}
	}

	/// <summary>
	/// Sprinting is disabled while a character is carried.
	/// </summary>
	public override bool CanSprint {
		get {
			return carryingCharacter == null;
		}
	}

	public override float RunSpeed {
		get {
			if (carryingCharacter == null) {
				return base.RunSpeed;
			} else {
				return grabMove.barrelRunSpeed;
			}
		}
	}

	public BrawlerCharacter CarryingCharacter {
		get {
			return carryingCharacter;
		}
	}

	public bool IsCarryingCharacter {
		get {
			return carryingCharacter != null;
		}
	}

	public override void Initialize (Player p) {
		// Set before base.Initialize, so whatever that initialization does with _movesHelper sees
		// the frog helper.
		_movesHelper = new FrogMovesHelper ();
		base.Initialize (p);
	}

	public override BasicMoveInfo IdleBasicMove {
		get {
			if (carryingCharacter == null) {
				return base.IdleBasicMove;
			} else {
				return grabMove.idle;
			}
		}
	}

	private FrogBarrelGrabSuccess grabMove;
	private float grabThrowTimer;
	private Transform victimRootTransform;
	private Transform grabTransform;
	private Vector3 victimRootBoneOffset;
	private FrogMovesHelper fMovesHelper;
	private bool characterFlippedAtStart;
	private bool initialFrogLookingRight;

	public void EnterCarryMode(BrawlerCharacter carryingCharacter, FrogBarrelGrabSuccess grabMove) {
		// The cast relies on the FrogMovesHelper assigned in Initialize.
		fMovesHelper = (FrogMovesHelper)MovesHelper;
		this.carryingCharacter = carryingCharacter;
		this.grabMove = grabMove;
		characterFlippedAtStart = false;
		carryingCharacter.SetGrabbedState (true, this);

		carryingCharacter.Movement.ResetExternalForces (true, true);
		// The victim is turned to face the opposite way from the frog.
		if (carryingCharacter.IsFacingRight == IsFacingRight) {
			carryingCharacter.Flip ();
		}

		Controller.OnDamageChanged += OnCharacterGotHit;
		Controller.OnCharacterFallout += OnFrogFallout;
		OnCharacterFrozen += FrogCharacter_OnCharacterFrozen;
		OnCharacterGrabbed += FrogCharacter_OnCharacterGrabbed;
		carryingCharacter.Controller.OnDamageChanged += OnCarryingEnemyHit;
		carryingCharacter.OnCharacterFrozen += CarryingCharacter_OnCharacterFrozen;
		carryingCharacter.OnComboBreakerPerformed += CarryingCharacter_OnComboBreakerPerformed;
		carryingCharacter.OnCharacterGrabbed += CarryingCharacter_OnCharacterGrabbed;
		carryingCharacter.Controller.OnCharacterFallout += CarryingCharacter_OnCharacterFallout;

		MovesHelper.SetCustomMoveSet (grabMove.throwCharacterMoves.ToArray());
		grabThrowTimer = 0;

		// The victim's root bone is later moved onto the frog's grab point. victimRootBoneOffset
		// keeps the victim's movement position at the same offset from that bone.
		victimRootTransform = carryingCharacter.HitBoxesScript.GetHitbox(BodyPart.root).position;
		grabTransform = HitBoxesScript.GetHitbox(BodyPart.grabPointVictim).position;

		// Cleared so the held victim is not treated as grounded.
		carryingCharacter.Movement.State.IsCollidingBelow = false;

		victimRootBoneOffset = carryingCharacter.Movement.CurrentPosition - victimRootTransform.position;

		// A mirrored victim facing left is flipped once. The flag lets OrientateCharacter flip it
		// back on exit.
		if (carryingCharacter.CharacterInfo.flipByMirroring && !carryingCharacter.IsFacingRight) {
			carryingCharacter.Flip ();
			characterFlippedAtStart = true;
		}

		// Compared in ExitCarryMode to undo the victim rotations added by Flip if the frog turned
		// during the carry.
		initialFrogLookingRight = IsFacingRight;
	}

	private void OnFrogFallout (DamageReceiver obj) {
		ExitCarryMode (true);
	}

	void CarryingCharacter_OnCharacterFallout (DamageReceiver obj) {
		ExitCarryMode (true);
		fMovesHelper.PlayAppropriateBasicMove ();
	}

	void FrogCharacter_OnCharacterGrabbed (BrawlerCharacter obj) {
		ExitCarryMode (true);
		fMovesHelper.PlayAppropriateBasicMove ();
	}

	void CarryingCharacter_OnCharacterGrabbed (BrawlerCharacter bcc)
	{
		// Only a grab by another character ends the carry.
		if (bcc != this) {
			ExitCarryMode (true);
			fMovesHelper.PlayAppropriateBasicMove ();
			AchievementsManager.CheckGrabOpponentStolenAchievement (this, bcc);					
		}
	}

	void CarryingCharacter_OnComboBreakerPerformed ()
	{
		ExitCarryMode (true);
		fMovesHelper.PlayAppropriateBasicMove ();
	}

	void CarryingCharacter_OnCharacterFrozen ()
	{
		ExitCarryMode (true);
		fMovesHelper.PlayAppropriateBasicMove ();
	}

	void FrogCharacter_OnCharacterFrozen ()
	{
		ExitCarryMode (true);
		fMovesHelper.PlayAppropriateBasicMove ();
	}

	/// <summary>
	/// Must remove exactly the handlers EnterCarryMode added. A leftover handler would call
	/// ExitCarryMode again after carryingCharacter is null.
	/// </summary>
	public void ExitCarryMode(bool forcedExit = false) {
		carryingCharacter.Controller.OnDamageChanged -= OnCarryingEnemyHit;
		Controller.OnDamageChanged -= OnCharacterGotHit;
		OnCharacterFrozen -= FrogCharacter_OnCharacterFrozen;
		OnCharacterGrabbed -= FrogCharacter_OnCharacterGrabbed;
		Controller.OnCharacterFallout -= OnFrogFallout;
		carryingCharacter.OnCharacterFrozen -= CarryingCharacter_OnCharacterFrozen;
		CarryingCharacter.OnComboBreakerPerformed -= CarryingCharacter_OnComboBreakerPerformed;
		carryingCharacter.OnCharacterGrabbed -= CarryingCharacter_OnCharacterGrabbed;
		carryingCharacter.Controller.OnCharacterFallout -= CarryingCharacter_OnCharacterFallout;
		carryingCharacter.Movement.State.OnPlatformEdgeLeft = carryingCharacter.Movement.State.OnPlatformEdgeRight = false;
		carryingCharacter.BehaviourState.Reset (carryingCharacter);

		carryingCharacter.SetGrabbedState (false, this);
		carryingCharacter.KillCurrentMove ();

		if (BehaviourState.IsJumping) {
			// A frog that is mid-jump gets one jump back.
			BehaviourState.AvailableJumps = 1;
		}

		if (IsFacingRight != initialFrogLookingRight) {
			carryingCharacter.XFrom.Rotate (Vector3.up, 180f, Space.Self);
			carryingCharacter.Flip ();
		}
		// Runs before carryingCharacter is cleared, because it reads it.
		OrientateCharacter ();

		// Drops any z offset picked up from the grab point.
		carryingCharacter.Movement.SetPosition (new Vector3 (carryingCharacter.Movement.CurrentPosition.x, carryingCharacter.Movement.CurrentPosition.y, 0), false);
		Controller.GrabVictim = null;
		carryingCharacter = null;

		// Only forced exits cancel the frog's current move.
		if (forcedExit) {
			KillCurrentMove ();
		}
		ClearStoredMoves ();
		MovesHelper.ResetMoveSet ();
	}

	private void OrientateCharacter() {
		if (characterFlippedAtStart) {
			carryingCharacter.Flip ();
		}
		if (carryingCharacter.IsFacingRight) {
			carryingCharacter.XFrom.rotation = Quaternion.Euler(0,90,0);
		} else {
			carryingCharacter.XFrom.rotation = Quaternion.Euler(0,-90,0);
		}
		if (carryingCharacter.CharacterInfo.flipByMirroring) {
			// The victim's own charRoot scale is kept, with its x sign set to match its facing.
			float charRootScale = carryingCharacter.IsFacingRight ?
				Mathf.Abs (carryingCharacter.charRoot.localScale.x) : -Mathf.Abs (carryingCharacter.charRoot.localScale.x);
			carryingCharacter.charRoot.localScale = new Vector3 (charRootScale, carryingCharacter.charRoot.localScale.y, carryingCharacter.charRoot.localScale.z);
		}
	}

	private void OnCharacterGotHit(DamageReceiver arg1, int arg2) {
		ExitCarryMode (true);
	}

	private void OnCarryingEnemyHit(DamageReceiver arg1, int arg2) {
		ExitCarryMode (true);
	}

	public override void DoUpdate (float deltaTime, bool inputFrame) {
		if (IsCarryingCharacter) {
			PositionVictim (inputFrame);
			if (inputFrame) {
				if (!CurrentMove.Move || (CurrentMove.Move.customMoveType != CustomMoveLogic.FROG_BARREL_THROW && 
				    CurrentMove.Move.customMoveType != CustomMoveLogic.FROG_BARREL_THROW_DOWN)) {
					grabThrowTimer += GameplayController.InputDeltaTime;
					// After the timeout, each input frame drains rageCostPerSecond ×
					// InputDeltaTime of rage. For example, 10 per second at 1/60 removes about
					// 0.17 per frame. Once rage is at or below 0 the carry ends, and during InRage
					// nothing is drained.
					if (grabThrowTimer > grabMove.autoReleaseTimeout) {
						if (Controller.Rage <= 0) {
							ExitCarryMode (true);
							fMovesHelper.PlayAppropriateBasicMove ();
						} else if (!Controller.InRage) {
							Controller.RemoveRage (grabMove.rageCostPerSecond * GameplayController.InputDeltaTime);
						}
					}
				}
			}			
		}
		base.DoUpdate (deltaTime, inputFrame);
	}

	private int airFrogLickCount;
	public override void OnGrounded () {
		// The air-lick count resets on landing, so the achievement check sees licks from one
		// airborne stretch.
		airFrogLickCount = 0;
		base.OnGrounded ();
	}

	public void InclementFrogAirLickCount () {
		airFrogLickCount += 1;
		AchievementsManager.CheckFrogLickingAchievement (this, airFrogLickCount);
	}

	/// <summary>
	/// On input frames, the victim's movement position is set so its root bone lands on the grab
	/// point. On every call, the bone is then snapped to the grab point's position and rotation.
	/// </summary>
	void PositionVictim (bool inputFrame) {
		if (inputFrame) {
			float maxY = Movement.DesiredPosition.y;
			victimRootBoneOffset = carryingCharacter.Movement.CurrentPosition - victimRootTransform.position;
			Vector3 targetPos = grabTransform.position + victimRootBoneOffset;
			// The victim is kept no lower than the frog's desired y. For example, a target y of
			// 0.5 with the frog at 0.8 becomes 0.8.
			targetPos.y = Math.Max (maxY, targetPos.y);
			carryingCharacter.Movement.SetPosition (targetPos, true);
		}
		victimRootTransform.position = grabTransform.position;
		victimRootTransform.rotation = grabTransform.rotation;
		if (CharacterInfo.flipByMirroring && !IsFacingRight) {
			// A mirrored frog facing left adds a 180° turn on both x and y.
			victimRootTransform.rotation *= Quaternion.Euler (180f, 180f, 0);
		}
	}

	public override void Flip () {
		if (carryingCharacter != null) {
			// The carried victim turns 180° with the frog. ExitCarryMode undoes this if the frog's
			// facing changed.
			carryingCharacter.XFrom.Rotate (Vector3.up, 180f, Space.Self);			
		}
		base.Flip ();
	}
}
