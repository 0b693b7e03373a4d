/*
 * Writes currentProgress as the progress count of the achievement with the given ID, for the main
 * player's platform data. Unknown IDs and achievements already completed are left untouched, and
 * the action finishes in every case.
 */
using HutongGames.PlayMaker;

public class FSMSetAchievementProgress : FsmStateAction
{
	public FsmString achievementID;
	public FsmInt currentProgress;

	public override void OnEnter()
	{
		AchievementBase achievement = AchievementsList.GetAchievement(achievementID.Value);
		if (achievement != null && !achievement.IsCompleted(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData))
		{
			achievement.SetCurrentProgressCount(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData, currentProgress.Value);
		}
		Finish();
	}
}
