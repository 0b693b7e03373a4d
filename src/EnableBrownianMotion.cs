/*
 * Drives the level's Brownian motion camera rig: sideways movement and the motion itself are set
 * independently from two flags. With no rig in the level nothing changes, but the action still
 * finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class EnableBrownianMotion : FsmStateAction {

	[RequiredField]
	public FsmBool enable;
	public FsmBool enableCameraSidewaysMovement;

	public override void OnEnter()
	{
		BrownianMotionRig bmr = ManagerBase<LevelSetup>.Instance.brownianMotionRig;
		if(bmr)
		{
			if(enableCameraSidewaysMovement.Value)
			{
				bmr.StartMovingSideways();
			}
			else
			{
				bmr.StopMovingSideways();
			}
			if(enable.Value)
			{
				bmr.StartMotion();
			}
			else
			{
				bmr.StopMotion();
			}
		}
		Finish();
	}

}
