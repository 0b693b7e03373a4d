/*
 * A tutorial step that counts how many times the player starts any listed move and finishes after
 * performCount. The move names are cached into _mInfo on enter. Each update compares the current
 * move with the one from the previous frame, so a move lasting several frames counts once.
 */
using System;

using HutongGames.PlayMaker;

using UnityEngine;





[ActionCategory("InputFrame")]

public class WaitToPerformMove : InputFrameFSMAction
{
	[RequiredField]
	[UIHint(UIHint.Variable)]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject player;

	[RequiredField]
	[ArrayEditor(VariableType.Object)]
	[ObjectType(typeof(MoveInfo))]
	public FsmArray moveInfos;

	[DefaultValue(Value = 1)]
	public FsmInt performCount;

	public FsmBool updateTask;

	private BrawlerCharacterController _bcc;

	private MoveInfo[] _mInfo;

	private MoveInfo movePreviousFrame;

	private int moveCounter;

	public override void InputOnEnter()
	{
		this._bcc = (player.Value as BrawlerCharacterController);
		this.moveCounter = 0;
		this._mInfo = new MoveInfo[this.moveInfos.Values.Length];
		for (int i = 0; i < this.moveInfos.Values.Length; i++)
		{
			this._mInfo[i] = (this.moveInfos.Values[i] as MoveInfo);
		}
	}

	public override void InputOnUpdate()
	{
		if (this._bcc.Character.CurrentMove.Move)
		{
			for (int i = 0; i < this._mInfo.Length; i++)
			{
				// A match counts only on the frame the current move object differs from last
				// frame's, so a move lasting several frames adds one.
				if (this._mInfo[i].moveName == this._bcc.Character.CurrentMove.Move.moveName && this.movePreviousFrame != this._bcc.Character.CurrentMove.Move)
				{

					this.moveCounter++;
					if (this.updateTask.Value)
					{
						UIManager.Instance.uiGameplayManager.taskTip.SetProgress(this.moveCounter, this.performCount.Value);
					}
					if (this.moveCounter >= this.performCount.Value)
					{
						base.Finish();
					}
				}
			}
		}
		// Stored every frame, including null frames, so performing the same move again after a gap
		// counts again.
		this.movePreviousFrame = this._bcc.Character.CurrentMove.Move;
	}
}
