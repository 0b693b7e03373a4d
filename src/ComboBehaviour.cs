/*
 * Animator state behaviour that raises onEnteredComboState with the state info each time its state
 * is entered.
 */
using System;
using UnityEngine;

public class ComboBehaviour : StateMachineBehaviour
{
	public event Action<AnimatorStateInfo> onEnteredComboState;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		this.onEnteredComboState.InvokeSafe(stateInfo);
	}
}
