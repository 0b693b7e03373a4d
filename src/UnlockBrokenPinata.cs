/*
 * Opens the reward for a pinata that just broke, at most once per pinata. It finds the pinata's
 * entry in the PinataBreakerHelper, marks the reward as shown and starts the store's OpenPinata
 * coroutine for that pinata type. The action finishes only when that coroutine calls back.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UnlockBrokenPinata : FsmStateAction
{
	[UIHint(UIHint.Variable)]
	[HutongGames.PlayMaker.Tooltip("The Pinata that broke")]
	[RequiredField]
	public FsmGameObject brokenPinata;
	PinataBreakerHelper.ScenePinata scenePinataBroken;

	public override void OnEnter()
	{
		if (brokenPinata.Value != null)
		{
			PinataBreakerHelper pHelper = base.Fsm.GetFsmGameObject("PinataHelper").Value.GetComponent<PinataBreakerHelper>();
			scenePinataBroken = pHelper.ScenePinataWithGO(brokenPinata.Value);
			if(scenePinataBroken != null)
			{
				if(scenePinataBroken.shownReward)
				{
					// do nothing because we already showed the reward for this pinata
				}
				else
				{
					scenePinataBroken.shownReward = true;
					Singleton<StoreManager>.Instance.StartCoroutine(Singleton<StoreManager>.Instance.OpenPinata(scenePinataBroken.pinataType, delegate
					{
						Finish();
					}));
					// Removing the entry means later scans of ScenePinatas, such as camera framing
					// and break waiting, no longer see this pinata.
					pHelper.ScenePinatas.Remove(scenePinataBroken);
				}
			}
			else
			{
				Debug.LogError("there was no broken pinata in the active scene pinatas");
			}
		}
		else
		{
			Debug.LogError("there was no broken pinata");
		}
	}
}
