/*
 * Allows a move only when ground is, or is not, below a point ahead of the character. It casts
 * down from half a unit above the current position, shifted along forward by parameter 2, for the
 * length in parameter 1. Entry is allowed when the hit result equals the boolean in parameter 0.
 */
using UnityEngine;

public class EdgeCheckRaycast : SimpleCustomMoveLogic
{
	public float raycastCheckRayLength;

	//custom params
	private bool _raycastShouldCollide;
	private float _raycastDistanceInFront;
	private MoveInfo _move;

	public override bool CustomEntryCondition (MoveInfo move)
	{
		_raycastShouldCollide = move.GetCustomParameterAsBool (0);
		raycastCheckRayLength = move.GetCustomParameterAsFloat (1);
		_raycastDistanceInFront = move.GetCustomParameterAsFloat (2);

		//intermediate
		Vector3 ppos = new Vector3 (_character.Movement.CurrentPosition.x, _character.Movement.CurrentPosition.y + 0.5f, 0f);
		ppos += _character.transform.forward * _raycastDistanceInFront;
		RaycastHit hit;
		LayerMask maskToCheck = GameplayController.GAMEPLAY_CONFIG.groundLayerMask;
		if (NordevexTools.Raycast (ppos, Vector2.down, raycastCheckRayLength, maskToCheck, out hit, Color.cyan)) {
			return _raycastShouldCollide;
		}
		else {
			return !_raycastShouldCollide;
		}
	}
}
