/*
 * Drives an optional Warlus_ElectricFist component every update. While the fist is electrocuting,
 * any victim this character hits gets an electrocuted effect of the fist's configured length.
 */
using UnityEngine;

public class WalrusFrankieCharacter : WalrusCharacter
{
	private Warlus_ElectricFist _electricFist;

	public WalrusFrankieCharacter()
	{
	}

	public override void Initialize(Player p)
	{
		base.Initialize(p);
		_electricFist = base.gameObject.GetComponent<Warlus_ElectricFist>();
	}

	public override void DoUpdate(float deltaTime, bool inputFrame)
	{
		base.DoUpdate(deltaTime, inputFrame);
		if ((bool)_electricFist)
		{
			_electricFist.DoUpdate(deltaTime, inputFrame);
		}
	}

	public override void RespawnCharacter(Vector3 resetPosition, Quaternion resetRotation, bool useMeteor)
	{
		// The fist is reset before the base respawn, which also resets the pillar and ice-platform
		// counters.
		_electricFist.ResetElectricFist();
		base.RespawnCharacter(resetPosition, resetRotation, useMeteor);
	}

	public override void OnHit(BrawlerCharacterController victim, Hit hit, MoveCollisionInfo collisionInfo)
	{
		base.OnHit(victim, hit, collisionInfo);
		if ((bool)_electricFist && _electricFist.IsElectrocuting())
		{
			victim.SetElectrocutedEffect(this, _electricFist.electricEffectLength);
		}
	}
}
