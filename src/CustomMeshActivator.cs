/*
 * Replaces the character's meshes with custom objects between two frames taken from the move's
 * custom parameters. Each toggle fires once per move, and the original meshes are restored at move
 * end.
 */
using UnityEngine;

public class CustomMeshActivator : CustomMoveLogic {

	public CharacterMaterialFX characterMaterialFX;
	public GameObject[] customMeshesToEnable;
	int _enableCustomMeshesFrame;
	int _disableCustomMeshesFrame;
	MoveInfo _move;

	public override void OnMoveStart (CurrentMoveInfo currentMove) {
		base.OnMoveStart (currentMove);

		_move = currentMove.Move;
		// Parameter 0 is the show frame and parameter 1 the hide frame. Each is cleared to -1
		// after firing.
		_enableCustomMeshesFrame = _move.GetCustomParameterAsInt(0);
		_disableCustomMeshesFrame = _move.GetCustomParameterAsInt(1);
	}

	public override void AfterMoveUpdate (CurrentMoveInfo currentMove) {
		base.AfterMoveUpdate (currentMove);
		if(currentMove.currentFrame == _enableCustomMeshesFrame) {
			ToggleCustomMeshes(true);
			_enableCustomMeshesFrame = -1;
		}
		if(currentMove.currentFrame == _disableCustomMeshesFrame) {
			ToggleCustomMeshes(false);
			_disableCustomMeshesFrame = -1;
		}
	}

	void ToggleCustomMeshes(bool visible) {
		// The renderers are disabled directly, the reverse of the custom objects' state.
		for(int i = 0; i < characterMaterialFX.characterMeshes.Length; i++) {
			characterMaterialFX.characterMeshes[i].enabled = !visible;
		}
		for(int i = 0; i < customMeshesToEnable.Length; i++) {
			customMeshesToEnable[i].SetActive(visible);
		}
	}

	public override void OnMoveEnd (MoveInfo oldMove, MoveInfo nextMove) {
		base.OnMoveEnd (oldMove, nextMove);
		ToggleCustomMeshes(false);
		_move = null;
	}
}
