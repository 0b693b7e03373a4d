/*
 * Uses the same downward ground-raycast entry check as the plain edge check. It also finds the
 * hitbox for the body part named by custom parameter 3 at move start, makes it a body collider,
 * and sets it back to no collider when the move ends.
 */
using UnityEngine;

public class EdgeCheckRaycastInvincibleBodyPart : SimpleCustomMoveLogic
{
	public float raycastCheckRayLength;

	//custom params
	private BodyPart _bodyPartToEnable;
	private HitBox _hitBoxToEnable;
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

	public override void OnMoveStart (CurrentMoveInfo currentMove)
	{
		base.OnMoveStart (currentMove);
		_bodyPartToEnable = currentMove.Move.GetCustomParameterAsBodyPart (3);
		// If no hitbox matches, nothing changes at start or end. Each start overwrites the field,
		// so OnMoveEnd reverts whichever hitbox the latest start found.
		_hitBoxToEnable = _character.HitBoxesScript.GetHitbox (_bodyPartToEnable);
		if (_hitBoxToEnable != null) {
			_hitBoxToEnable.collisionType = CollisionType.bodyCollider;
		}
	}

	public override void OnMoveEnd (MoveInfo oldMove, MoveInfo nextMove)
	{
		base.OnMoveEnd (oldMove, nextMove);

		if (_hitBoxToEnable != null) {
			_hitBoxToEnable.collisionType = CollisionType.noCollider;
		}
	}
}
