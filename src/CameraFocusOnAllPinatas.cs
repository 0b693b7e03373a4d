/*
 * Rebuilds the gameplay camera's target list so it frames the player's character together with
 * every pinata still active in the scene. Existing targets are cleared first, and the vertical
 * offset is restored to the configured gameplay value. The action finishes in the same frame.
 */
using HutongGames.PlayMaker;

public class CameraFocusOnAllPinatas : FsmStateAction
{
	[UIHint(UIHint.Variable)]
	[RequiredField]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject player;
	[Tooltip("Camera influence fade in/out time")]
	public FsmFloat fadeTime;

	public override void OnEnter()
	{
		BrawlerCharacterController bcc = player.Value as BrawlerCharacterController;

		GameplayController.Instance.ProCameraController.CameraTargets.Clear();
		GameplayController.Instance.ProCameraController.ChangeVerticalOffset(GameplayController.GAMEPLAY_CONFIG.cameraOptions.verticalOffset);

		if(bcc.Character)
		{
			GameplayController.Instance.ProCameraController.AddCameraTarget(bcc.Character, bcc.Character.transform, 1f, 1f, fadeTime.Value);
		}

		// The helper comes from the FSM's GameObject variable named PinataHelper. Entries that
		// WaitForPinataToBreak marked inactive are skipped below.
		PinataBreakerHelper pHelper = base.Fsm.GetFsmGameObject("PinataHelper").Value.GetComponent<PinataBreakerHelper>();
		foreach (PinataBreakerHelper.ScenePinata scenePinata in pHelper.ScenePinatas)
		{
			if(scenePinata.activeInScene)
			{
				PinataEnvDamageReceiver pinata = scenePinata.pinataGO.GetComponent<PinataEnvDamageReceiver>();
				if(pinata)
				{
					GameplayController.Instance.ProCameraController.AddCameraTarget(null, pinata.transform, 1f, 1f, fadeTime.Value);
				}
			}
		}

		Finish();
	}
}
