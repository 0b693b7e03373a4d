/*
 * Asks the gameplay camera effects manager to blur or unblur the scene over fadeTime, skipping the
 * call when no manager exists, and always finishes at once.
 */
using HutongGames.PlayMaker;

public class BlurCamera : FsmStateAction
{
	[Tooltip("Fade in/out time")]
	public FsmFloat fadeTime;
	[RequiredField]
	public FsmBool value;

	public override void OnEnter()
	{
		if(GameplayController.Instance.CameraEffectsManager != null)
		{
			GameplayController.Instance.CameraEffectsManager.BlurScene(value.Value, fadeTime.Value);
		}

		Finish();
	}
}
