/*
 * Runs a move that swaps the character's meshes for custom objects between two frames taken from
 * the move's custom parameters. Each update it also aims a separate chicken animator along the
 * character's last-frame velocity.
 */
using UnityEngine;

public class ChickenActivator : CustomMoveLogic {

	public CharacterMaterialFX characterMaterialFX;
	public Animator chickenAnimator;
	public GameObject[] customMeshesToEnable;
	int _enableCustomMeshesFrame;
	int _disableCustomMeshesFrame;
	MoveInfo _move;

	/// <summary>
	/// Facing right, a velocity of (1, -1) gives 45 from Vector3.Angle, which becomes 315 because y
	/// is negative.
	/// </summary>
	void SetCharacterRotation(Vector3 directionVector) {
		float angle = Vector3.Angle(directionVector, (_character.DirectionSign * Vector3.right));
		if(directionVector.y < -0.001f){
			angle = 360f - angle;
		}
		chickenAnimator.SetFloat(AnimationHash.moveBlendParam, angle);
	}

	public override void OnMoveStart (CurrentMoveInfo currentMove) {
		base.OnMoveStart (currentMove);

		_move = currentMove.Move;
		// Custom parameter 0 is the frame that shows the custom meshes and parameter 1 the frame
		// that hides them.
		_enableCustomMeshesFrame = _move.GetCustomParameterAsInt(0);
		_disableCustomMeshesFrame = _move.GetCustomParameterAsInt(1);
	}

	public override void AfterMoveUpdate (CurrentMoveInfo currentMove) {
		base.AfterMoveUpdate (currentMove);

		SetCharacterRotation(_character.Movement.VelocityLastFrame);

		if(currentMove.currentFrame == _enableCustomMeshesFrame) {
			ToggleCustomMeshes(true);
			// Setting the frame to -1 makes each toggle fire once, since currentFrame does not
			// match -1.
			_enableCustomMeshesFrame = -1;
		}
		if(currentMove.currentFrame == _disableCustomMeshesFrame) {
			ToggleCustomMeshes(false);
			_disableCustomMeshesFrame = -1;
		}
	}

	void ToggleCustomMeshes(bool visible) {
		// The character meshes are hidden whenever the custom meshes are shown, and shown again
		// when they are hidden.
		characterMaterialFX.ToggleCharacterMeshes(!visible);
		for(int i = 0; i < customMeshesToEnable.Length; i++) {
			customMeshesToEnable[i].SetActive(visible);
		}
	}

	public override void OnMoveEnd (MoveInfo oldMove, MoveInfo nextMove) {
		base.OnMoveEnd (oldMove, nextMove);
		// Ending the move always restores the character meshes, even if the hide frame was never
		// reached.
		ToggleCustomMeshes(false);
		_move = null;
	}
}
