/*
 * Fires an additive idle animation trigger at intervals while the hawk idles. Idle_Start resets
 * the timer. Idle_Update accumulates input-frame time, sets the start trigger once the interval
 * from GetIdleChangeTime has elapsed, and restarts the countdown. Idle_End sets the stop trigger.
 */
using UnityEngine;

public class HawkMovesHelper : MovesHelper
{
	private float _idleAdditiveTime = -1f;

	private float _idleAdditiveTimer = -1f;

	private int triggerStartHash;

	private int triggerStopHash;

	private bool _initializedHash;

	public HawkMovesHelper()
	{
	}

	private void Idle_InitAdditiveTimer()
	{
		_idleAdditiveTimer = 0f;
		_idleAdditiveTime = GetIdleChangeTime();
		// The trigger hashes are computed once, on the first idle start, and reused.
		if (!_initializedHash)
		{
			triggerStartHash = Animator.StringToHash("IdleAdditiveStart");
			triggerStopHash = Animator.StringToHash("IdleAdditiveStop");
			_initializedHash = true;
		}
	}

	public override void Idle_Start()
	{
		Idle_InitAdditiveTimer();
		base.Idle_Start();
	}

	public override void Idle_Update()
	{
		_idleAdditiveTimer += GameplayController.InputDeltaTime;
		if (_idleAdditiveTimer >= _idleAdditiveTime)
		{
			Character.MecanimHelper.SetTrigger(triggerStartHash);
			Idle_InitAdditiveTimer();
		}
		base.Idle_Update();
	}

	public override void Idle_End()
	{
		Character.MecanimHelper.SetTrigger(triggerStopHash);
		base.Idle_End();
	}
}
