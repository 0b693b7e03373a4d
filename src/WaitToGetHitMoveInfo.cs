/*
 * A tutorial step that finishes once the player has been hit a set number of times by listed
 * moves. It can optionally hold the player and attacker at fixed points. On enter it subscribes to
 * the player's OnHit event, and on exit it unsubscribes. Every hit is judged by the move name of
 * the player's LastHit.
 */
using HutongGames.PlayMaker;

using UnityEngine;





[ActionCategory("InputFrame")]

public class WaitToGetHitMoveInfo : InputFrameFSMAction
{
	[RequiredField]
	[UIHint(UIHint.Variable)]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject player;

	[RequiredField]
	[ArrayEditor(VariableType.Object)]
	[ObjectType(typeof(MoveInfo))]
	[HutongGames.PlayMaker.Tooltip("Getting hit by any of these moves will count")]
	public FsmArray moveInfos;

	[RequiredField]
	[DefaultValue(Value = 1)]
	public FsmInt hitCount;

	[DefaultValue(Value = false)]
	public FsmBool keepCharactersAtPlace;

	[UIHint(UIHint.Variable)]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject attacker;

	public FsmGameObject playerHoldAtPoint;

	public FsmGameObject attackerHoldAtPoint;

	private BrawlerCharacterController _player;

	private BrawlerCharacterController _attacker;

	private int _hitCount;

	private int _receivedHits;

	private Transform _attackerHoldPosition;

	private Transform _playerHoldPosition;

	public override void InputOnEnter()
	{
		// The attacker and both hold points are read only in this mode. InputOnUpdate uses them
		// only when the same flag is set.
		if (keepCharactersAtPlace.Value)
		{
			_attackerHoldPosition = attackerHoldAtPoint.Value.transform;
			_attacker = attacker.Value as BrawlerCharacterController;
			_playerHoldPosition = playerHoldAtPoint.Value.transform;
		}
		_player = (player.Value as BrawlerCharacterController);
		_player.OnHit += _player_OnDamageChanged;
		_hitCount = hitCount.Value;
		_receivedHits = 0;
	}

	public override void InputOnUpdate()
	{
		if (!keepCharactersAtPlace.Value)
		{
			return;
		}
		// A squared distance above 1 means the character has drifted more than 1 unit, and only
		// then is it snapped back to its hold point.
		if ((this._player.Character.XFrom.position - this._playerHoldPosition.position).sqrMagnitude > 1f)
		{
			this._player.Character.Movement.SetPosition(this._playerHoldPosition.position, true);
		}
		if ((this._attacker.Character.XFrom.position - this._attackerHoldPosition.position).sqrMagnitude > 1f)
		{
			this._attacker.Character.Movement.SetPosition(this._attackerHoldPosition.position, true);
		}
	}

	/// <summary>
	/// The event arguments are not used. The hit is identified through _player.LastHit instead, and
	/// a hit with no owning move is never counted.
	/// </summary>
	private void _player_OnDamageChanged(BrawlerCharacter victim, BrawlerCharacter damageDealer)
	{
		for (int i = 0; i < this.moveInfos.Values.Length; i++)
		{
			MoveInfo mi = this.moveInfos.Values[i] as MoveInfo;
			// Each listed entry is checked, so a move that appears twice in moveInfos counts twice
			// for one hit.
			if (this._player.LastHit.OwnerMove != null && this._player.LastHit.OwnerMove.moveName == mi.moveName)
			{
				this._receivedHits++;
				if (this._receivedHits >= this._hitCount)
				{
					base.Finish();
				}
			}
		}
	}

	public override void InputOnExit()
	{
		this._player.OnHit -= new BrawlerCharacterController.GetHitDelegate(this._player_OnDamageChanged);
	}
}
