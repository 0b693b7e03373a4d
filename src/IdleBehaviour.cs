/*
 * Animator state behaviour that reports entering and leaving its state through the onEnterIdle and
 * onExitIdle events, passing along the state info.
 */
using System;
using UnityEngine;

public class IdleBehaviour : StateMachineBehaviour
{
	public event Action<AnimatorStateInfo> onEnterIdle;

	public event Action<AnimatorStateInfo> onExitIdle;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		this.onEnterIdle.InvokeSafe(stateInfo);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		this.onExitIdle.InvokeSafe(stateInfo);
	}
}
