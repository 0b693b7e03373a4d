/*
 * Overrides OnEnter directly, so it runs at once rather than on the input frame. It hands input
 * devices to all playing players only when the skip-menu-tutorials debug flag is set.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("Debug")]
public class DebugDistributeInput : InputFrameFSMAction
{
	public override void OnEnter()
	{
		if(GameplayController.DEBUG.debugSkipMenuTutorials)
		{
			Singleton<JoystickMapper>.Instance.DistributeInputDevicesToAllPlayingPlayers();
		}

		Finish();
	}
}
