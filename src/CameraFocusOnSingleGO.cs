/*
 * Points the camera at one pinata: it clears all camera targets, zeroes the vertical offset and
 * adds the pinata's explodeFX transform as the only target.
 */
using HutongGames.PlayMaker;

public class CameraFocusOnSingleGO : FsmStateAction
{
	[RequiredField]
	public FsmGameObject target;
	[Tooltip("Camera influence fade in/out time")]
	public FsmFloat fadeTime;
	float previousMaxZoom;

	public override void OnEnter()
	{
		GameplayController.Instance.ProCameraController.CameraTargets.Clear();
		GameplayController.Instance.ProCameraController.ChangeVerticalOffset(0);
		PinataEnvDamageReceiver pinata = target.Value.GetComponent<PinataEnvDamageReceiver>();
		// If the object has no PinataEnvDamageReceiver, the camera is left with no targets at all.
		if (pinata)
		{
			GameplayController.Instance.ProCameraController.AddCameraTarget(null, pinata.explodeFX, 1f, 1f, fadeTime.Value);
		}
		Finish();
	}
}
