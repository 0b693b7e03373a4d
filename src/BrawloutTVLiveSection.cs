/*
 * While shown, polls every four real-time seconds: if the API is available it marks the parent
 * connected and reloads replays with false, otherwise it marks it disconnected and hides the empty
 * and loading indicators.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using BeldeTec.Core;
using Newtonsoft.Json;

public class BrawloutTVLiveSection : BrawloutTVSection
{
    private Coroutine _refreshCoroutine;

    public override void Show()
    {
        base.Show();
        _refreshCoroutine = StartCoroutine(RefreshData());
    }

    public override void Hide(System.Action onHideDelayed)
    {
        StopCoroutine(_refreshCoroutine);
        base.Hide(onHideDelayed);
    }

    private IEnumerator RefreshData()
    {
        do
        {
            // The first poll comes four seconds after Show, and polling runs until Hide stops it.
            yield return new WaitForSecondsRealtime(4);

            if (BeldeTecApi.IsAvailable)
            {
                _parentView.UpdateConnectionState(true);
                LoadReplays(false);
            }
            else
            {
                _parentView.UpdateConnectionState(false);
                emptyResult.SetActive(false);
                loading.SetActive(false);
            }
        }
        while (true);
    }
}
