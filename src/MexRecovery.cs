/*
 * A special air move that hides a body-part object (custom1) for the duration of the move. At end,
 * if the character is grounded, it resets the air special counter for this move's kind, primary or
 * secondary. It then shows the object again unless CheckProjectileSingleton(10) returns true.
 */
using System;
using UnityEngine;

public class MexRecovery : SpecialAirMove
{
	private GameObject mexHat;

	public static CustomMoveParameterDefinition[] GetEditorParameters()
	{
		return new CustomMoveParameterDefinition[4]
		{
			new CustomMoveParameterDefinition
			{
				name = "Condition Move ",
				type = CustomMoveParameterType.Boolean
			},
			new CustomMoveParameterDefinition
			{
				name = "Moves Count ",
				type = CustomMoveParameterType.Int
			},
			new CustomMoveParameterDefinition
			{
				name = "Available If Count <= ",
				type = CustomMoveParameterType.Boolean
			},
			new CustomMoveParameterDefinition
			{
				name = "Secondary Type Move ",
				type = CustomMoveParameterType.Boolean
			}
		};
	}

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		base.OnMoveStart(currentMove);
		// Looked up again on every start rather than cached in Initialize.
		mexHat = base._character.HitBoxesScript.GetBodyPartTransform(BodyPart.custom1).gameObject;
		mexHat.gameObject.SetActive(value: false);
	}

	public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
		base.OnMoveEnd(oldMove, nextMove);
		if (base._character.Movement.State.IsGrounded)
		{
			// secondaryMove comes from the base class and decides which of the two counters is
			// reset.
			if (secondaryMove)
			{
				base._character.Movement.AirSecondarySpecialMoveCount = 0;
			}
			else
			{
				base._character.Movement.AirSpecialMoveCount = 0;
			}
		}
		if (!base._character.CheckProjectileSingleton(10))
		{
			mexHat.gameObject.SetActive(value: true);
		}
	}
}
