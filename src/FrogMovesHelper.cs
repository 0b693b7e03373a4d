/// <summary>
/// Swaps the frog's basic movement animations for carry-specific clips while it is carrying another
/// character. Each overridden *_Start hook checks fCharacter.IsCarryingCharacter; if it is set, the
/// hook plays the matching clip from the FrogBarrelGrabSuccess component and sets the behaviour
/// flags itself, and otherwise it defers to MovesHelper. PlayAppropriateBasicMove maps whichever
/// carry clip is playing back to its normal counterpart. Initialize must run before any hook,
/// because both cached fields are filled there.
/// </summary>
public class FrogMovesHelper : MovesHelper
{
	private FrogCharacter fCharacter;

	private FrogBarrelGrabSuccess grabSuccessCustomMove;

	public FrogMovesHelper()
	{
	}

	public override void Initialize(BrawlerCharacter character)
	{
		base.Initialize(character);
		// The hooks below read IsCarryingCharacter from this cached cast on every call, so this
		// helper expects a FrogCharacter.
		fCharacter = character as FrogCharacter;
		// The carry-variant clips come from a component on the same GameObject.
		grabSuccessCustomMove = character.GetComponent<FrogBarrelGrabSuccess>();
	}

	public override void Idle_Start()
	{
		if (fCharacter.IsCarryingCharacter)
		{
			PlayBasicMove(grabSuccessCustomMove.idle);
		}
		else
		{
			base.Idle_Start();
		}
	}

	public override void Locomotion_Start()
	{
		if (fCharacter.IsCarryingCharacter)
		{
			PlayBasicMove(grabSuccessCustomMove.locomotion);
		}
		else
		{
			base.Locomotion_Start();
		}
	}

	public override void Turn_Start()
	{
		if (fCharacter.IsCarryingCharacter)
		{
			PlayBasicMove(grabSuccessCustomMove.turn);
			// The carry branch sets the turning flag itself because base.Turn_Start is not called
			// here.
			Character.BehaviourState.IsTurning = true;
		}
		else
		{
			base.Turn_Start();
		}
	}

	public override void JumpUp_Start()
	{
		if (fCharacter.IsCarryingCharacter)
		{
			// Setting AvailableJumps to zero leaves no further jump while carrying, whatever the
			// character's normal jump count is.
			Character.BehaviourState.AvailableJumps = 0;
			PlayBasicMove(grabSuccessCustomMove.jumpup);
			// This call uses the default argument, unlike the double-jump and fall branches, which
			// pass false.
			SetAirSpeedParam();
			Character.BehaviourState.IsJumping = true;
		}
		else
		{
			base.JumpUp_Start();
		}
	}

	public override void JumpDoubleUp_Start()
	{
		if (fCharacter.IsCarryingCharacter)
		{
			// The carry set reuses its jumpup clip for the double jump.
			PlayBasicMove(grabSuccessCustomMove.jumpup);
			SetAirSpeedParam(false);
			Character.BehaviourState.AvailableJumps = 0;
			Character.BehaviourState.IsJumping = true;
		}
		else
		{
			base.JumpDoubleUp_Start();
		}
	}

	public override void JumpFall_Start()
	{
		if (fCharacter.IsCarryingCharacter)
		{
			PlayBasicMove(grabSuccessCustomMove.jumpFall);
			SetAirSpeedParam(false);
			Character.BehaviourState.IsJumping = true;
		}
		else
		{
			base.JumpFall_Start();
		}
	}

	public override void TakeOff_Start()
	{
		if (fCharacter.IsCarryingCharacter)
		{
			PlayBasicMove(grabSuccessCustomMove.takeOff);
			// The clip is auto-scaled only when no attack move is current and the clip is flagged
			// autoSpeed.
			if (!Character.CurrentMove.Move && grabSuccessCustomMove.takeOff.autoSpeed)
			{
				// The clip is stretched to last exactly the jump delay. For example, 6 frames at
				// 1/60 s gives 0.1 s, so a 0.3 s clip plays at speed 3.
				float num = Character.CharacterInfo.physics.jumpDelay * GameplayController.InputDeltaTime;
				float speed = grabSuccessCustomMove.takeOff.clip1.length / num;
				Character.MecanimHelper.SetSpeed(speed);
			}
			Character.BehaviourState.IsJumping = true;
			Character.BehaviourState.IsTakingOff = true;
		}
		else
		{
			base.TakeOff_Start();
		}
	}

	public override void LandHeavy_Start()
	{
		if (fCharacter.IsCarryingCharacter)
		{
			PlayBasicMove(grabSuccessCustomMove.jumpLand);
			// Both landing kinds share one carry clip and clear momentum on touchdown.
			Character.Movement.ResetMomentum();
			Character.BehaviourState.IsJumping = true;
			Character.BehaviourState.IsLanding = true;
		}
		else
		{
			base.LandHeavy_Start();
		}
	}

	public override void LandSoft_Start()
	{
		if (fCharacter.IsCarryingCharacter)
		{
			PlayBasicMove(grabSuccessCustomMove.jumpLand);
			Character.Movement.ResetMomentum();
			Character.BehaviourState.IsJumping = true;
			Character.BehaviourState.IsLanding = true;
		}
		else
		{
			base.LandSoft_Start();
		}
	}

	/// <summary>
	/// If the current basic move is a carry clip, this plays its normal counterpart. A carry turn
	/// or any other move is left alone, and jumpLand always maps to the heavy landing.
	/// </summary>
	public void PlayAppropriateBasicMove()
	{
		if (fCharacter.CurrentBasicMove == grabSuccessCustomMove.jumpLand)
		{
			PlayBasicMove(_basicMoves.bm_landingHeavy);
		}
		else if (fCharacter.CurrentBasicMove == grabSuccessCustomMove.takeOff)
		{
			PlayBasicMove(_basicMoves.bm_takeOff);
		}
		else if (fCharacter.CurrentBasicMove == grabSuccessCustomMove.jumpFall)
		{
			PlayBasicMove(_basicMoves.bm_jumpFall);
		}
		else if (fCharacter.CurrentBasicMove == grabSuccessCustomMove.jumpup)
		{
			PlayBasicMove(_basicMoves.bm_jumpUp);
		}
		else if (fCharacter.CurrentBasicMove == grabSuccessCustomMove.idle)
		{
			PlayBasicMove(_basicMoves.bm_idle);
		}
		else if (fCharacter.CurrentBasicMove == grabSuccessCustomMove.locomotion)
		{
			PlayBasicMove(_basicMoves.bm_locomotion);
		}
	}
}
