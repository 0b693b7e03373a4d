/*
 * Removes a trajectory stored by DrawHitTrajectory. It looks the trajectory up in the
 * TutorialHelper by key, returns its line renderer object and any point objects to ObjectPool,
 * then drops the key. An unknown key only finishes the action.
 */
using HutongGames.PlayMaker;

public class HideHitTrajectory : InputFrameFSMAction
{
	[RequiredField]
	public FsmString trajectoryKey;
	[UIHint(UIHint.Variable)]
	[Tooltip("TutorialHelper")]
	[RequiredField]
	public FsmGameObject tutorialHelper;

	public override void InputOnEnter()
	{
		TutorialHelper tHelper = tutorialHelper.Value.GetComponent<TutorialHelper>();
		HitTrajectoryDrawer.HitTrajectoryData trajectory = tHelper.GetTrajectory(trajectoryKey.Value);
		if (trajectory != null)
		{
			ObjectPool.ReturnObject(trajectory.lineRenderer.gameObject);
			if (trajectory.points != null)
			{
				for (int i = 0; i < trajectory.points.Count; i++)
				{
					ObjectPool.ReturnObject(trajectory.points[i]);
				}
			}
			tHelper.RemoveTrajectory(trajectoryKey.Value);
		}
		Finish();
	}
}
