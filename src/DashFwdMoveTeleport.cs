/*
 * Forward teleport dash that combines the frame-scheduled mesh hiding and sand cover of the
 * backward teleport with the forward dash's flip on start. At the end it restores the meshes and
 * removes the sand. It undoes the flip only when a following move cuts it off before its final
 * frame.
 */
using UnityEngine;

public class DashFwdMoveTeleport : CustomMoveLogic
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
		// The parameter layout matches the backward teleport: 0 hide, 1 show, 2 sand on, 3 sand
		// off. A frame that never arrives leaves its event unfired until OnMoveEnd restores the
		// meshes.
		_disableMeshesFrame = _move.GetCustomParameterAsInt (0);
		_enableMeshesFrame = _move.GetCustomParameterAsInt (1);
		_turnMeshesToSandFrame = _move.GetCustomParameterAsInt (2);
		_turnMeshesFromSandFrame = _move.GetCustomParameterAsInt (3);
		_character.Flip ();
		_character.Controller.ResetCacheTurnedMove ();
	}

	public override void AfterMoveUpdate (CurrentMoveInfo currentMove)
	{
		base.AfterMoveUpdate (currentMove);

		if (currentMove.currentFrame == _disableMeshesFrame)
		{
			SetGameObjectsActive(teleportMove.meshesToHideShow, false);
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
		// Both conditions are needed: a move that ran all its frames keeps the new facing, and so
		// does an end with no next move.
		if (_character.CurrentMove.currentFrame < _character.CurrentMove.totalFrames && nextMove)
		{
			_character.Flip ();
			_character.Controller.ResetCacheTurnedMove ();
		}
	}
}
