/*
 * Moves an FSM action's callbacks onto gameplay frames instead of the FSM's own update. OnEnter
 * starts a gameplay coroutine that waits one gameplay frame and calls InputOnEnter. If that call
 * does not finish the action, a second coroutine calls InputOnUpdate once per gameplay frame while
 * the state is active. OnExit stops both coroutines and, only when the action never finished,
 * schedules InputOnExit one frame later. Reset likewise defers InputOnReset by a frame.
 */
using HutongGames.PlayMaker;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base Class for FSM Actions that we want to exectute on the Input Frame instead of Update
/// </summary>
public class InputFrameFSMAction : FsmStateAction
{
	/// <summary>
	/// Handles to running coroutines, kept so OnExit can stop them. Each coroutine clears its own
	/// handle when it ends.
	/// </summary>
	private GameplayCoroutine onEnterCR;
	private GameplayCoroutine onUpdateCR;

	public override void OnEnter()
	{
		onEnterCR = GameplayController.Instance.StartGameplayCoroutine(InputOnEnterCR());
	}

	public override void Reset()
	{
		
		// The deferred reset is only scheduled while the game is playing and a GameplayController
		// exists to run the coroutine.
		if (Application.isPlaying && GameplayController.Instance != null)
		{
			GameplayController.Instance.StartGameplayCoroutine(InputOnResetCR());
		}
	}

	IEnumerator InputOnResetCR()
	{
		yield return new WaitForGameplayFrames(1);

		InputOnReset();
	}

	public override void OnExit()
	{
		if (GameplayController.Instance != null)
		{
			if (onEnterCR != null)
			{
				GameplayController.Instance.StopGameplayCoroutine(onEnterCR);
			}

			if (onUpdateCR != null)
			{
				GameplayController.Instance.StopGameplayCoroutine(onUpdateCR);
			}

			if (!Finished)
			{
				GameplayController.Instance.StartGameplayCoroutine(InputOnExitCR());
			}
		}
	}

	IEnumerator InputOnExitCR()
	{
		yield return new WaitForGameplayFrames(1);

		InputOnExit();
	}

	IEnumerator InputOnUpdateCR()
	{
		while (Active)
		{
			yield return new WaitForGameplayFrames(1);
	
			InputOnUpdate();
		}

		onUpdateCR = null;
	}

	IEnumerator InputOnEnterCR()
	{
		yield return new WaitForGameplayFrames(1);

		InputOnEnter();

		if (!Finished)
		{
			onUpdateCR = GameplayController.Instance.StartGameplayCoroutine(InputOnUpdateCR());
		}

		onEnterCR = null;
	}

	public virtual void InputOnEnter()
	{
	}

	public virtual void InputOnUpdate()
	{
	}

	public virtual void InputOnExit()
	{
	}

	public virtual void InputOnReset()
	{
	}
}
