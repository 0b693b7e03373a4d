/*
 * Animator state behaviour that reports entering and leaving its state through the onEnter and
 * onExit events, passing along the state info.
 */
using System;
using UnityEngine;

public class TurnBehaviour : StateMachineBehaviour
{
	public event Action<AnimatorStateInfo> onEnter;

	public event Action<AnimatorStateInfo> onExit;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		this.onEnter.InvokeSafe(stateInfo);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		this.onExit.InvokeSafe(stateInfo);
	}
}
