/// <summary>
/// At idle loop boundaries, this switches from the first idle clip once it has played for
/// _idle_ChangeTime seconds, and it rolls a new change time whenever another clip ends.
/// </summary>
public class JuanMovesHelper : MovesHelper
{
	public JuanMovesHelper()
	{
	}

	public override void Idle_LoopEnd(AnimationData animationData)
	{
		// A change time of 0 turns the switching off.
		if (!(_idle_ChangeTime == 0f))
		{
			if (animationData.clipHash == _basicMoves.bm_idle.hash1)
			{
				// This is the total time spent on the first clip. For example, 2 loops of 1.5 s
				// plus 0.4 s gives 3.4 s.
				float num = (float)animationData.timesPlayed * animationData.secondsTotal + animationData.secondsPlayed;
				if (num >= _idle_ChangeTime)
				{
					PlayBasicMove(_basicMoves.bm_idle, 3);
				}
			}
			else if (animationData.clipHash == _basicMoves.bm_idle.hash2)
			{
				PlayBasicMove(_basicMoves.bm_idle, 2);
				_idle_ChangeTime = GetIdleChangeTime();
			}
			else
			{
				PlayBasicMove(_basicMoves.bm_idle, 2);
				_idle_ChangeTime = GetIdleChangeTime();
			}
		}
	}
}
