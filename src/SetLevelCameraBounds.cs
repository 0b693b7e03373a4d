using HutongGames.PlayMaker;
using UnityEngine;
using HutongGames.PlayMaker.Actions;

/// <summary>
/// Sets the level camera. This replaces the values from the GameLevel
/// camera settings.
/// </summary>
public class SetLevelCameraBounds : InputFrameFSMAction
{

    [RequiredField]
    public FsmVector2 horizontalBounds;
    [RequiredField]
    public FsmVector2 verticalBounds;

    public override void InputOnEnter()
    {
        // Pushes the limits to the live camera first, then stores them on LevelSetup so later
        // reads of the level bounds match what the camera enforces.
        GameplayController.Instance.ProCameraController.SetCameraLimits(horizontalBounds.Value, verticalBounds.Value);
        ManagerBase<LevelSetup>.Instance.horizontalBounds = horizontalBounds.Value;
        ManagerBase<LevelSetup>.Instance.verticalBounds = verticalBounds.Value;
        Finish();
    }

}
