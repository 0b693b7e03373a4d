/*
 * Shows a short kill notice, either a killer-versus-loser pair or a suicide portrait, framed in
 * team or player colours and played with a matching animation. The object is activated, then
 * hidden again after about 1.5 seconds, after which the kill info grid is re-laid out. A Show
 * during that window resets the shared timer, so the notice stays up longer without a second
 * coroutine starting.
 */
using System.Collections;
using UnityEngine;

public class UIKillInfo : MonoBehaviour
{
	public Animation anim;

	[Header("Killed")]
	public GameObject killedGroup;
	public UITexture killerTexture;
	public UIWidget killerFrame;
	public UITexture loserTexture;
	public UIWidget loserFrame;

	[Header("Suicide")]
	public GameObject suicideGroup;
	public UITexture suicideTexture;
	public UIWidget suicideFrame;

    const float SHOW_TIME = 1.5f;
    float _timer;
    private bool _isDelayedDeactivationEnabled;

    public void Show(Player killer, Player loser)
	{
		// A null killer, or one equal to the loser, takes the suicide branch, which still reads
		// the loser, so loser must not be null.
		if(killer != null && killer != loser)
		{
			suicideGroup.gameObject.SetActive (false);
			killedGroup.gameObject.SetActive (true);
			killerTexture.mainTexture = killer.PlayerSetup.Hero.GetColorVariation(killer.PlayerSetup.ColorIndex).HUDTexture;
			loserTexture.mainTexture = loser.PlayerSetup.Hero.GetColorVariation(loser.PlayerSetup.ColorIndex).deadTexture;
			if(Singleton<MenuSelections>.Instance.Teams)
			{
				killerFrame.color = EntryPoint.GLOBAL_CONFIG.uiOptions.GetTeamColor(killer.PlayerSetup.TeamIndex);
				loserFrame.color = EntryPoint.GLOBAL_CONFIG.uiOptions.GetTeamColor(loser.PlayerSetup.TeamIndex);
			}
			else
			{
				killerFrame.color = EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int)killer.index);
				loserFrame.color = EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int)loser.index);
			}
			anim.Play ("KillInfo_Show");
		}
		else
		{
			suicideGroup.gameObject.SetActive(true);
			killedGroup.gameObject.SetActive(false);
			suicideTexture.mainTexture = loser.PlayerSetup.Hero.GetColorVariation(loser.PlayerSetup.ColorIndex).deadTexture;
			if(Singleton<MenuSelections>.Instance.Teams)
			{
				suicideFrame.color = EntryPoint.GLOBAL_CONFIG.uiOptions.GetTeamColor(loser.PlayerSetup.TeamIndex);
			}
			else
			{
				suicideFrame.color = EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int)loser.index);
			}
			anim.Play ("KillInfo_Show_Suicide");
		}
        gameObject.SetActive(true);
        _timer = 0f;
        // The flag keeps a single countdown running; it is set as soon as the coroutine starts,
        // before its first yield.
        if (!_isDelayedDeactivationEnabled)
            StartCoroutine(DelayedDeactivate());
    }

    IEnumerator DelayedDeactivate()
    {
        _isDelayedDeactivationEnabled = true;
        // Adds each frame's deltaTime, so at 60 fps the 1.5 seconds take about 90 frames.
        while (_timer < SHOW_TIME)
        {
            _timer += Time.deltaTime;
            yield return null;
        }
        gameObject.SetActive(false);
        _isDelayedDeactivationEnabled = false;
        // Re-lays out the kill info grid once this entry has hidden.
        BaseMenuController<InGameMenuController>.Instance.killInfoGrid.Reposition();
    }
}
