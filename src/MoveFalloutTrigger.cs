using HutongGames.PlayMaker;

/// <summary>
/// Based on the INDEX of the falloutTriggers array in the ManagerBase<LevelSetup>.Instance.falloutTriggers[triggerIndex] you can move this trigger
/// </summary>
public class MoveFalloutTrigger : InputFrameFSMAction {

	[RequiredField]
	public FsmVector3 targetPosition;
	[RequiredField]
	[Tooltip("Index of the trigger in LevelSetups array")]
	public FsmInt triggerIndex;

	public override void InputOnEnter()
	{
		// Throws when triggerIndex is outside the level's falloutTriggers array.
		FalloutTrigger trigger = ManagerBase<LevelSetup>.Instance.falloutTriggers[triggerIndex.Value];
		trigger.transform.position = targetPosition.Value;
		// Bounds are refreshed after the move so the trigger uses its new position.
		trigger.UpdateBounds();
		Finish();
	}
}
