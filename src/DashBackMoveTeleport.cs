/*
 * Backward teleport dash. At start it reads four frame numbers from the move's custom parameters
 * and flips away from held input. After each move update it hides or shows the mesh objects and
 * toggles the sand cover when the current frame matches one of those numbers. OnMoveEnd restores
 * visible, uncovered meshes at whatever frame the move stopped.
 */
using UnityEngine;

public class DashBackMoveTeleport : CustomMoveLogic
{
	public TeleportMove teleportMove;
	private int _enableMeshesFrame;
	private int _disableMeshesFrame;
	private int _turnMeshesToSandFrame;
	private int _turnMeshesFromSandFrame;
	private MoveInfo _move;

	public override void OnMoveStart (CurrentMoveInfo currentMove)
	{
		base.OnMoveStart (currentMove);
		_move = currentMove.Move;
		// Parameters 0 to 3 are the hide, show, sand-on and sand-off frames. For example, with 3,
		// 10, 2, 12 the meshes turn sandy on frame 2, hide on 3, show on 10 and lose the sand on
		// 12.
		_disableMeshesFrame = _move.GetCustomParameterAsInt (0);
		_enableMeshesFrame = _move.GetCustomParameterAsInt (1);
		_turnMeshesToSandFrame = _move.GetCustomParameterAsInt (2);
		_turnMeshesFromSandFrame = _move.GetCustomParameterAsInt (3);
		if (_character.DirectionSign * _character.Controller.CurrentHorizontalInput > 0f) {
			_character.Flip ();
		}
	}

	public override void AfterMoveUpdate (CurrentMoveInfo currentMove)
	{
		base.AfterMoveUpdate (currentMove);

		if (currentMove.currentFrame == _disableMeshesFrame)
		{
			SetGameObjectsActive(teleportMove.meshesToHideShow, false);
			// Resetting to -1 marks the event as done, so seeing the same frame value again does
			// not fire it twice.
			_disableMeshesFrame = -1;
		}

		if (currentMove.currentFrame == _enableMeshesFrame)
		{
			SetGameObjectsActive(teleportMove.meshesToHideShow, true);
			_enableMeshesFrame = -1;
		}

		if (currentMove.currentFrame == _turnMeshesToSandFrame)
		{
			teleportMove.characterMaterialFXSmear.ToggleSandCovered (true, 0.1f);
			_turnMeshesToSandFrame = -1;
		}

		if (currentMove.currentFrame == _turnMeshesFromSandFrame)
		{
			teleportMove.characterMaterialFXSmear.ToggleSandCovered (false, 0.1f);
			_turnMeshesFromSandFrame = -1;
		}
	}

	public override void OnMoveEnd (MoveInfo oldMove, MoveInfo nextMove)
	{
		base.OnMoveEnd (oldMove, nextMove);
		teleportMove.characterMaterialFXSmear.ToggleSandCovered (false, 0.1f);
		SetGameObjectsActive (teleportMove.meshesToHideShow, true);
		_move = null;
	}
}
