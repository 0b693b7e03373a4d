/*
 * A practice mode variant that clears the match replay and loads an FSM holder from the tutorial
 * asset bundle. It then instantiates the FSM for the selected type; if loading fails, the main
 * menu is loaded with an error. StopGame stops and destroys that FSM and clears the reference.
 */
using System.Collections;
using AssetBundles;
using UnityEngine;

public class TutorialGameMode : PracticeGameMode
{
	private PlayMakerFSM modeFSM;
	
	public override IEnumerator Initialize()
	{
		yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());

        GameplayController.Instance.MatchReplay = null;

        var loadOperation = AssetBundleManager.LoadAssetAsync("tutorial", "Tutorial", typeof(FSMHolder), false);

		yield return GameModeHandler.Instance.StartCoroutine(loadOperation);

		var fsmHolder = loadOperation.GetAsset<FSMHolder>();
		if (fsmHolder != null)
		{
			var fsmPrefab = fsmHolder.GetFSM(Singleton<MenuSelections>.Instance.FSMtype);
			modeFSM = Object.Instantiate(fsmPrefab);
		}
		else
		{
			EntryPoint.Instance.DoAfterLoading(() => EntryPoint.Instance.LoadMainMenu(true, "Error loading tutorial"), 0f);
		}
	}
	
	public override void StopGame()
	{
		if (modeFSM != null)
		{
			modeFSM.Fsm.Stop();
			
			Object.Destroy(modeFSM.gameObject);
			
			modeFSM = null;
		}
	}
}
