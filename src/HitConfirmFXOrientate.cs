/*
 * Move logic that declares one integer editor parameter for a hit-confirm particle index,
 * defaulting to 2, and leaves move start to the base logic.
 */
using System;
using UnityEngine;

public class HitConfirmFXOrientate : CustomMoveLogic
{
	private int hitConfirmFXIndex;


	public static CustomMoveParameterDefinition[] GetEditorParameters()
	{
		return new[]
		{
			new CustomMoveParameterDefinition
			{
				name = "Index of HitConfirm Particle FX",
				type = CustomMoveParameterType.Int,
				defaultIntValue = 2
			}
		};
	}

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		base.OnMoveStart(currentMove);
	}

}
