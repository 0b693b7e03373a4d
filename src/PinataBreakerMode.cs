/*
 * A practice mode that, after the base setup, clears the match replay and loads an FSM holder from
 * the pinata_breaker bundle. It then clones the PlayMaker state machine matching the menu's FSM
 * type. If the holder fails to load, it schedules a return to the main menu with an error message.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Com.LuisPedroFonseca.ProCamera2D;
using AssetBundles;

using Random = UnityEngine.Random;

public class PinataBreakerMode : PracticeGameMode
{
    private PlayMakerFSM modeFSM;

    public override IEnumerator Initialize()
    {
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());

        GameplayController.Instance.MatchReplay = null;
        AssetBundleLoadAssetOperation loadOperation = AssetBundleManager.LoadAssetAsync("pinata_breaker", "PinataBreaker", typeof(FSMHolder), false, 2, true);
        yield return GameModeHandler.Instance.StartCoroutine(loadOperation);

        FSMHolder fsmHolder = loadOperation.GetAsset<FSMHolder>();

        if (fsmHolder != null)
        {
            var fsm = fsmHolder.GetFSM(Singleton<MenuSelections>.Instance.FSMtype);
            this.modeFSM = GameObject.Instantiate<PlayMakerFSM>(fsm);
        }
        else
        {
            EntryPoint.Instance.DoAfterLoading(() => EntryPoint.Instance.LoadMainMenu(true, "Error loading pinata breaker FSM", false), 0f);
        }
    }
}
