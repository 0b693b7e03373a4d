using UnityEngine;
using System.Collections;

/// <summary>
/// This class offers custom move logic for ledge grab behaviour of characters.
/// The format works together with the format of <see cref="LedgeGrabAnchorPoint"/>.
/// </summary>
public class LedgeGrab : SimpleCustomMoveLogic
{
	private const int FADE_FRAMES = 3;

	/// <summary>
	/// The <see cref="GameplayCoroutine"/> that smoothly fades a ledge
	/// grabbing character onto its anchor point so that he fit's there.
	/// </summary>
	private GameplayCoroutine fadeCR;

	/// <summary>
	/// Whether the character was made invincible when grabbing the ledge.
	/// This value is passed on to a following <see cref="LedgeGrabMove"/>.
	/// </summary>
	private bool enableInvincibility;

	/// <summary>
	/// The <see cref="LedgeGrabAnchorPoint"/> to give an anchor-point for
	/// this very custom move. This is called this way because every frame
	/// can only possess one ledge anchor and this anchor defines the position.
	/// </summary>
	private LedgeGrabAnchorPoint _ledge;

	/// <summary>
	/// The frame to free the ledge-grab when the move is exited.
	/// This is read out of the <see cref="MoveInfo"/>.
	/// </summary>
	private int frameToFreeLedgeAt = -1;

	/// <summary>
	/// The frame to disable the invincibility state at.
	/// </summary>
	private int frameToDisableInvincibility = -1;

	#region CUSTOM MOVE PARAMS

	public static CustomMoveParameterDefinition[] GetEditorParameters()
	{
		return new[]
		{
			new CustomMoveParameterDefinition
			{
				name = "Free Ledge At: ",
				type = CustomMoveParameterType.AnimationFrame
			},
			new CustomMoveParameterDefinition
			{
				name = "Invincibility End At: ",
				type = CustomMoveParameterType.AnimationFrame
			}
		};
	}

	#endregion

	#region PUBLIC METHODS

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		base.OnMoveStart(currentMove);

		// Frame values of -1 never match a frame, so nothing triggers until these parameters are
		// read.
		frameToFreeLedgeAt = currentMove.Move.GetCustomParameterAsInt(0);
		frameToDisableInvincibility = currentMove.Move.GetCustomParameterAsInt(1);

		// Handle External states of the character.
		_character.Movement.ResetExternalForces(true, true);
		_character.Movement.ResetMomentum();

		// Handle the Ledge and potential fading.
		_ledge = _character.Movement.State.LedgeGrabPoint;
		// The ledge is occupied before the position is set; FreeLedge releases it.
		_ledge.OccupyLedge(_character);
		if (_ledge.MovingAnchor)
		{
			// If the ledge-anchor is a moving anchor, we snap to the environments position
			// which has been already updated during this frame.
			_character.Movement.SetDesiredPosition(GetCharacterDesiredPosition());
		}
		else
		{
			// A static ledge eases the character onto the anchor over FADE_FRAMES frames, while a
			// moving one snaps at once.
			fadeCR = GameplayController.Instance.StartGameplayCoroutine(FadePosition(_character.Movement.CurrentPosition));
		}

		// The character is turned to face away from the ledge's direction value.
		if (_character.DirectionSign == _ledge.direction)
			_character.Flip();

		// Only grant the jump back
		_character.BehaviourState.ResetAvailableJumps(_character);
		_character.BehaviourState.AvailableJumps--;

		// Invincibility is only granted if the character has landed since the last ledge grab,
		// so that grabbing the ledge repeatedly does not keep the character invincible.
		enableInvincibility = _character.Movement.LastLandedAt > _character.Movement.LastLedgeGrabAt || (_character.Movement.LastLandedAt == 0f && _character.Movement.LastLedgeGrabAt == 0f);
		if (enableInvincibility)
			_character.SetInvincibleState(true);
		
		_character.MovesHelper.JumpFall_Start();


		// Notify last Ledge-Grab, because in some combinations we want to prevent harsh repetitions.
		_character.Movement.LastLedgeGrabAt = GameplayController.Instance.GameplayTime;
		
		// Marking the apex as reached at the ledge means a later fall starts from here.
		_character.Movement.State.AirApexReached = true;
		_character.Movement.State.AirApexPosition = _character.Movement.CurrentPosition;
	}

	public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
	{
		if (currentMove.currentFrame == frameToFreeLedgeAt)
		{
			// detach from ledge, allow falling
			FreeLedge();
		}

		if (currentMove.currentFrame == frameToDisableInvincibility)
		{
			_character.SetInvincibleState(false);
		}
	}

	public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
		// detach from ledge, allow falling
		if (_character.CurrentMove.currentFrame <= frameToFreeLedgeAt)
		{
			FreeLedge();
		}

		if (nextMove)
		{
			ICustomMoveLogic cml = _character.MovesHelper.GetCustomMoveLogic(nextMove);
			if (cml is LedgeGrabMove)
			{
				LedgeGrabMove nextLedgeGrabMove = (cml as LedgeGrabMove);
				// The invincibility flag is passed on before it is reset below.
				nextLedgeGrabMove.enableInvincibility = enableInvincibility;
			}
		}

		// Set character invincibility back to false when the move ends
		_character.SetInvincibleState(false);
		enableInvincibility = false;
		
		// The fade must stop so that it cannot keep moving the character after the move ends.
		if (fadeCR != null)
		{
			GameplayController.Instance.StopGameplayCoroutine(fadeCR);
			fadeCR = null;
		}
	}

	#endregion

	#region PRIVATE METHODS

	private Vector3 GetCharacterDesiredPosition()
	{
		return new Vector3(_ledge.GrabPosition.x,
						   _ledge.GrabPosition.y,
						   _character.Movement.CurrentPosition.z);
	}

	/// <summary>
	/// Fades the position of the character from
	/// <code>start</code> to the position of the ledge anchor.
	/// </summary>
	/// <param name="start"></param>
	/// <returns></returns>
	private IEnumerator FadePosition(Vector3 start)
	{
		int timer = 0;
		while (timer < FADE_FRAMES)
		{
			// Progress is (timer + 1) / 3, i.e. 1/3, 2/3 and 1, so the last step lands exactly on
			// the anchor.
			_character.Movement.SetDesiredPosition(Vector3.Lerp(start, GetCharacterDesiredPosition(), (timer + 1) / (float)FADE_FRAMES));
			timer++;
			yield return new WaitForGameplayFrames(1);
		}
		fadeCR = null;
		yield break;
	}

	private void FreeLedge()
	{
		if (_character.Movement.State.OnLedgeGrab)
		{
			_character.Movement.State.LedgeGrabPoint.FreeLedge(_character);
			_character.Movement.State.OnLedgeGrab = false;
		}
	}

	#endregion
}
