/*
 * A tutorial step that waits for the player to perform moveSequence in order. It finishes after
 * the last move, and it fires failedEvent if a started sequence is broken by another move or by no
 * move at all. Before the first match, unrelated moves are ignored.
 */
using HutongGames.PlayMaker;

using UnityEngine;





public class WaitToPerformMoveSequence : InputFrameFSMAction
{
	[RequiredField]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject player;

	[RequiredField]
	[ArrayEditor(VariableType.Object)]
	[ObjectType(typeof(MoveInfo))]
	public FsmArray moveSequence;

	[RequiredField]
	public FsmEvent failedEvent;

	private BrawlerCharacterController _bcc;

	private bool _sequnceStarted;

	private int _sequenceIndex;

	public override void InputOnEnter()
	{
		this._bcc = (player.Value as BrawlerCharacterController);
		this._sequnceStarted = false;
		this._sequenceIndex = 0;
	}

	public override void InputOnUpdate()
	{
		MoveInfo mi = this.moveSequence.Values[this._sequenceIndex] as MoveInfo;
		MoveInfo miPrev = null;
		// Once the sequence has started, the previous expected move is also tolerated, because it
		// is often still playing on the frames after it matched.
		if (this._sequnceStarted)
		{
			miPrev = (this.moveSequence.Values[this._sequenceIndex - 1] as MoveInfo);
		}
		if (this._bcc.Character.CurrentMove.Move)
		{
			// A match advances the index on every frame it holds. For the sequence [A, B], seeing
			// A moves to B, and A staying active is accepted as the previous move.
			if (this._bcc.Character.CurrentMove.Move.moveName == mi.moveName)
			{
				this._sequnceStarted = true;
				this._sequenceIndex++;
				if (this._sequenceIndex >= this.moveSequence.Values.Length)
				{
					base.Finish();
				}
			}
			else if (!(miPrev != null) || !(miPrev.moveName == this._bcc.Character.CurrentMove.Move.moveName))
			{
				if (this._sequnceStarted)
				{
					this.Fsm.Event(this.failedEvent);
				}
			}
		}
		else if (this._sequnceStarted)
		{
			this.Fsm.Event(this.failedEvent);
		}
	}
}
