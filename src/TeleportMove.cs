/*
 * Hides the character's meshes and toggles a sand-covered material effect at frames set per move,
 * for a teleport. OnMoveStart reads four frame numbers, and AfterMoveUpdate compares each against
 * the current frame. OnMoveEnd removes the sand and shows the meshes whatever frames were reached,
 * so a cut-short move still leaves the character visible.
 */
using UnityEngine;

public class TeleportMove : CustomMoveLogic
{
    public GameObject[] meshesToHideShow;
    public CharacterMaterialFXSmear characterMaterialFXSmear;

    private int _enableMeshesFrame;
    private int _disableMeshesFrame;

    private int _turnMeshesToSandFrame;
    private int _turnMeshesFromSandFrame;

    private MoveInfo _move;
    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        base.OnMoveStart(currentMove);
        _move = currentMove.Move;

        _disableMeshesFrame = _move.GetCustomParameterAsInt(0);
        _enableMeshesFrame = _move.GetCustomParameterAsInt(1);
        _turnMeshesToSandFrame = _move.GetCustomParameterAsInt(2);
        _turnMeshesFromSandFrame = _move.GetCustomParameterAsInt(3);
    }

    public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
    {
        base.AfterMoveUpdate(currentMove);

        if (currentMove.currentFrame == _disableMeshesFrame)
        {
            ToggleMeshes(false);
            // Clearing the marker to -1 stops a later report of the same frame from firing it
            // again; OnMoveStart loads it anew for the next use.
            _disableMeshesFrame = -1;
        }

        if (currentMove.currentFrame == _enableMeshesFrame)
        {
            ToggleMeshes(true);
            _enableMeshesFrame = -1;
        }

        if (currentMove.currentFrame == _turnMeshesToSandFrame)
        {
            characterMaterialFXSmear.ToggleSandCovered(true, 0.1f);
            _turnMeshesToSandFrame = -1;
        }

        if (currentMove.currentFrame == _turnMeshesFromSandFrame)
        {
            characterMaterialFXSmear.ToggleSandCovered(false, 0.1f);
            _turnMeshesFromSandFrame = -1;
        }
    }

    private void ToggleMeshes(bool show)
    {
        SetGameObjectsActive(meshesToHideShow, show);

        // Equipped gear is hidden with the body and is restored with it in OnMoveEnd.
        if(characterMaterialFXSmear.EquippedGear != null)
        {
            characterMaterialFXSmear.EquippedGear.SetActive(show);
        }
    }

    public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
    {
        base.OnMoveEnd(oldMove, nextMove);

        // This runs even if the to-sand frame never came, undoing the effect after an interrupted
        // move.
        characterMaterialFXSmear.ToggleSandCovered(false, 0.1f);
        ToggleMeshes(true);
        _move = null;
    }
}
