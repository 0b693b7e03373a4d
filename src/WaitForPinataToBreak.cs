/*
 * Waits until one of the scene's active pinatas breaks, then reports it. OnEnter subscribes to the
 * health changes of each active pinata and sets the helper's PinatasCanBeBrokenNow flag. The first
 * pinata whose health reaches zero is dropped from the camera, unsubscribed, marked inactive and
 * written to outputBrokenPinata before the action finishes. With no active pinata,
 * eventAllScenePinatasBroken is sent instead.
 */
using HutongGames.PlayMaker;
using System.Collections.Generic;

public class WaitForPinataToBreak : FsmStateAction
{
	[RequiredField]
	public FsmEvent eventAllScenePinatasBroken;
	[UIHint(UIHint.Variable)]
	[Tooltip("The Pinata that broke")]
	[RequiredField]
	public FsmGameObject outputBrokenPinata;
	PinataBreakerHelper pHelper;
	/// <summary>
	/// Same list object as the helper's ScenePinatas, so removals made elsewhere, such as by
	/// UnlockBrokenPinata, show up here.
	/// </summary>
	List<PinataBreakerHelper.ScenePinata> scenePinatas;

	public override void OnEnter()
	{
		pHelper = base.Fsm.GetFsmGameObject("PinataHelper").Value.GetComponent<PinataBreakerHelper>();
		scenePinatas = pHelper.ScenePinatas;

		bool atLeastOnePinataActiveInScene = false;
		foreach (PinataBreakerHelper.ScenePinata scenePinata in scenePinatas)
		{
			if (scenePinata.activeInScene)
			{
				atLeastOnePinataActiveInScene = true;
				EnvironmentDamageReceiver pinata = scenePinata.pinataGO.GetComponent<EnvironmentDamageReceiver>();
				if (pinata)
				{
					pinata.OnHealthChanged += Pinata_OnPinataBroke;
				}
			}
		}

		if (!atLeastOnePinataActiveInScene)
		{
			Fsm.Event(eventAllScenePinatasBroken);
		}
		pHelper.PinatasCanBeBrokenNow = true;
	}

	public override void OnExit()
	{
		// Unsubscribes by the current activeInScene flag; a pinata set inactive on breaking
		// is unsubscribed by the break handler.
		foreach (PinataBreakerHelper.ScenePinata scenePinata in scenePinatas)
		{
			if (scenePinata.activeInScene)
			{
				EnvironmentDamageReceiver pinata = scenePinata.pinataGO.GetComponent<EnvironmentDamageReceiver>();
				if (pinata)
				{
					pinata.OnHealthChanged -= Pinata_OnPinataBroke;
				}
			}
		}

		if (pHelper != null)
		{
			pHelper.PinatasCanBeBrokenNow = false;
		}
	}

	void Pinata_OnPinataBroke(EnvironmentDamageReceiver dmgReceiver, float health)
	{
		// Example: a change from 50 to 30 is ignored, while one to 0 or below ends the wait.
		if (health <= 0)
		{
			GameplayController.Instance.ProCameraController.RemoveCameraTarget(dmgReceiver.transform, 2);
			dmgReceiver.OnHealthChanged -= Pinata_OnPinataBroke;
			PinataBreakerHelper.ScenePinata breakingPinata = pHelper.ScenePinataWithGO(dmgReceiver.gameObject);
			if(breakingPinata != null)
			{
				// Later waits and CameraFocusOnAllPinatas skip inactive entries.
				breakingPinata.activeInScene = false;
			}
			outputBrokenPinata.Value = dmgReceiver.gameObject;
			Finish();
		}
	}
}
