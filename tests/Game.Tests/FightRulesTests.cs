using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules a hit rests on, driven the way the controller's hit check and GetHit use them: the
/// attack's hurtboxes against the victim's hitboxes, then knockback, stun and freeze from the hit,
/// the game mode's hit strength, and rage on the controllers.
/// </summary>
public class FightRulesTests : IDisposable
{
	readonly MatchWorld _world = new MatchWorld();
	readonly HitOptions _options;

	public FightRulesTests()
	{
		_options = GameplayController.GAMEPLAY_CONFIG.hitOptions;
		_options.weakHit = new HitTypeOptions { particleInfo = new ParticleInfo(), hitSound = HitSoundType.None };
		_options.mediumHit = new HitTypeOptions { particleInfo = new ParticleInfo(), orientToHitDirection = false };
		_options.heavyHit = new HitTypeOptions { particleInfo = new ParticleInfo(), disableHurtAnimation = true };
	}

	public void Dispose()
	{
		_world.Dispose();
	}

	static Hit Punch()
	{
		return new Hit
		{
			baseDamage = 5f,
			maxDamage = 15f,
			knockbackGrowth = 1f,
			knockbackForce = new AnimationForce { direction = Vector2.right, magnitude = 2f, maxMagnitude = 6f },
			hurtBoxes = new[] { new HurtBox { bodyPart = BodyPart.rightHand, radius = 0.3f } }
		};
	}

	BrawlerCharacter Fighter(string name, Vector3 position)
	{
		GameObject go = _world.Make(name);
		go.transform.position = position;
		HitBoxesScript hitBoxes = go.AddComponent<HitBoxesScript>();
		hitBoxes.hitBoxes = new[]
		{
			new HitBox { bodyPart = BodyPart.head, position = go.transform, localPosition = new Vector3(0f, 1.5f, 0f), radius = 0.4f },
			new HitBox { bodyPart = BodyPart.root, position = go.transform, localPosition = new Vector3(0f, 0.6f, 0f), radius = 0.6f }
		};
		return go.AddComponent<BrawlerCharacter>();
	}

	[Fact]
	public void AnAttackThatReachesTheOpponentLandsWithKnockbackStunAndFreeze()
	{
		BrawlerCharacter attacker = Fighter("Attacker", Vector3.zero);
		BrawlerCharacter victim = Fighter("Victim", new Vector3(1f, 0f, 0f));
		Hit punch = Punch();
		List<HurtBoxInstance> active = new List<HurtBoxInstance> { new HurtBoxInstance(punch.hurtBoxes[0], new Vector3(0.5f, 1.5f, 0f)) };

		MoveCollisionInfo contact = attacker.HitBoxesScript.TestCollision(active, victim, punch.hitConfirmType);
		Assert.NotNull(contact);
		Assert.Equal(BodyPart.head, contact.hitBoxBodyPart);
		Assert.False(contact.hitBoxHidden);
		Assert.InRange(contact.position.x, 0.5f, 1f);

		// At 10% damage the punch throws a weight-1 fighter 9.5 units: 16 stun frames, 4 frozen.
		float knockback = punch.CalculateKnockback(10, 1f);
		Assert.Equal(9.505f, knockback, 3);
		Assert.Equal(16, Hit.StunTime(knockback, punch.overrideStunTimeMultiplier));
		Assert.Equal(4, new ClassicGameMode().GetFreezeFrames(punch, Vector2.right * knockback));

		// Out of reach, and a hidden (invincible) head is touched but reported as such.
		active[0].Position = new Vector3(-0.5f, 1.5f, 0f);
		Assert.Null(attacker.HitBoxesScript.TestCollision(active, victim, punch.hitConfirmType));
		active[0].Position = new Vector3(0.5f, 1.5f, 0f);
		victim.HitBoxesScript.HideHitBoxes(new[] { BodyPart.head }, true);
		Assert.True(attacker.HitBoxesScript.TestCollision(active, victim, punch.hitConfirmType).hitBoxHidden);
	}

	[Fact]
	public void KnockbackGrowsWithDamageAndChargeButNeedsABaseForce()
	{
		Hit punch = Punch();
		Assert.True(punch.CalculateKnockback(80, 1f) > punch.CalculateKnockback(10, 1f));
		Assert.True(punch.CalculateKnockback(80, 2f) < punch.CalculateKnockback(80, 1f));

		// A charged hit moves from its base to its max with the charge.
		punch.knockbackForce.useCharge = true;
		Hit full = Punch();
		full.baseDamage = 15f;
		full.knockbackForce.magnitude = 6f;
		Assert.Equal(Punch().CalculateKnockback(10, 1f), punch.CalculateKnockback(10, 1f, 0f), 4);
		Assert.Equal(full.CalculateKnockback(10, 1f), punch.CalculateKnockback(10, 1f, 1f), 4);

		punch.knockbackForce.magnitude = 0f;
		Assert.Equal(0f, punch.CalculateKnockback(80, 1f, 1f));
	}

	[Fact]
	public void FreezeIsCappedDoubledByElectricityAndLengthenedByCharge()
	{
		ClassicGameMode mode = new ClassicGameMode();
		Hit punch = Punch();
		Vector2 huge = Vector2.right * (_options.freezeForceLimit * 3f);

		Assert.Equal(_options.maxFreezeFrames, mode.GetFreezeFrames(punch, huge));
		Assert.Equal(_options.minFreezeFrames, mode.GetFreezeFrames(punch, Vector2.zero));

		punch.hitTypeDetail = HitTypeDetail.Electric;
		Assert.Equal(Mathf.RoundToInt(_options.maxFreezeFrames * _options.electricHitFreezeMultiplier), mode.GetFreezeFrames(punch, huge));

		punch.hitTypeDetail = HitTypeDetail.Normal;
		punch.knockbackForce.useCharge = true;
		Assert.Equal(_options.maxFreezeFrames + 4, mode.GetFreezeFrames(punch, huge, 0.5f));
		Assert.Equal(_options.maxFreezeFrames, mode.GetFreezeFrames(punch, huge, 0f));

		// The hit's own count follows the same rule.
		Assert.Equal(mode.GetFreezeFrames(punch, huge, 0.5f), punch.FreezeFrames(huge, 0.5f));
	}

	[Fact]
	public void HitStrengthFollowsTheKnockbackBands()
	{
		ClassicGameMode mode = new ClassicGameMode();
		Hit punch = Punch();

		Assert.Equal(HitStrengh.Weak, mode.GetHitEffect(punch, _options.lightHurtLimit, null).hitStrength);
		Assert.Equal(HitStrengh.Medium, mode.GetHitEffect(punch, _options.lightHurtLimit + 1f, null).hitStrength);
		HitTypeInstance heavy = mode.GetHitEffect(punch, _options.launcherForceLimit, null);
		Assert.Equal(HitStrengh.Heavy, heavy.hitStrength);
		Assert.True(heavy.disableHurtAnimation);

		// A hit with its own effects keeps the band but takes its own options.
		punch.overrideHitEffects = true;
		punch.hitEffects = new HitTypeOptions { particleInfo = new ParticleInfo(), dontSpawnHit = true, hitSound = HitSoundType.Punch };
		HitTypeInstance own = mode.GetHitEffect(punch, _options.launcherForceLimit, null);
		Assert.Equal(HitStrengh.Heavy, own.hitStrength);
		Assert.False(own.disableHurtAnimation);
		Assert.Equal(HitSoundType.None, own.hitSound);
	}
}

public class RageRulesTests : IDisposable
{
	readonly MatchWorld _world = new MatchWorld();
	readonly BrawlerCharacterController _fighter;
	readonly RageOptions _rage;

	public RageRulesTests()
	{
		_rage = GameplayController.GAMEPLAY_CONFIG.rageOptions;
		_rage.damageTakenMultiplier = 1.5f;
		_rage.staleMoveRageIntakeMultiplier = 0.5f;
		_rage.rageLength = 10f;
		_world.Input();
		_fighter = _world.Make("Controller").AddComponent<PlayerController>();
		_fighter.Initialize(new Player { index = PlayerIndex.Player1 });
	}

	public void Dispose()
	{
		_world.Dispose();
	}

	static Hit Jab()
	{
		MoveInfo move = ScriptableObject.CreateInstance<MoveInfo>();
		move.moveName = "jab";
		return new Hit { OwnerMove = move, activeFramesBegin = 3 };
	}

	// GetHit queues the hit as stale before the damage adds rage.
	void TakeHit(Hit hit, float damage)
	{
		_fighter.CacheStaleHit(hit);
		_fighter.AddRageWhenTakingDamage(damage, hit);
	}

	[Fact]
	public void DamageFillsRageFasterForARepeatedMove()
	{
		Hit jab = Jab();
		TakeHit(jab, 8f);
		Assert.Equal(12f, _fighter.Rage);
		TakeHit(jab, 8f);
		Assert.Equal(12f + 18f, _fighter.Rage);

		// Another move is fresh again.
		Hit kick = Jab();
		kick.OwnerMove.moveName = "kick";
		TakeHit(kick, 8f);
		Assert.Equal(12f + 18f + 12f, _fighter.Rage);
	}

	[Fact]
	public void FullRageCanBeEnteredThenDrainsAndEnds()
	{
		// The gauge as the controllers inherit it; entering rage on a controller also lights its
		// fighter, which needs the fighter's art.
		RageGauge gauge = _world.Make("Gauge").AddComponent<RageGauge>();
		gauge.Initialize(new Player());
		List<bool> toggles = new List<bool>();
		gauge.OnToggleRage += (receiver, on) => toggles.Add(on);

		gauge.AddRage(RageDamageReceiver.COMBO_BREAKER_RAGE);
		Assert.True(gauge.ComboBreakerReady);
		Assert.False(gauge.TryToEnterRage());

		gauge.AddRage(500f);
		Assert.Equal(RageDamageReceiver.MAX_RAGE, gauge.Rage);
		Assert.True(gauge.TryToEnterRage());
		Assert.False(gauge.TryToEnterRage());

		// Half the rage length leaves half the gauge; nothing is gained meanwhile.
		gauge.DoUpdate(true, _rage.rageLength / 2f);
		gauge.AddRage(30f);
		Assert.Equal(RageDamageReceiver.MAX_RAGE / 2f, gauge.Rage, 3);
		Assert.True(gauge.InRage);

		gauge.DoUpdate(true, _rage.rageLength / 2f + 0.1f);
		Assert.False(gauge.InRage);
		Assert.Equal(0f, gauge.Rage);
		Assert.Equal(new[] { true, false }, toggles);
	}

	sealed class RageGauge : RageDamageReceiver
	{
	}
}

public class KnockOutTests : IDisposable
{
	readonly MatchWorld _world = new MatchWorld();

	public void Dispose()
	{
		_world.Dispose();
	}

	// A controller possessing a fighter, as the match spawns them (the fighter's body, its moves and
	// movement, is art this repo lacks).
	BrawlerCharacterController Fighter(PlayerIndex index, BrawlerCharacter body)
	{
		BrawlerCharacterController controller = _world.Make("Controller" + index).AddComponent<PlayerController>();
		controller.Initialize(new Player { index = index });
		body.OnPossessed(controller);
		typeof(BrawlerCharacterController).GetProperty("Character").SetValue(controller, body);
		return controller;
	}

	[Fact]
	public void AKnockOutCountsForTheLastAttackerAndTheirKillStreak()
	{
		_world.Input();
		_world.Gameplay();
		_world.Store();
		MasteryTitlesList.Init();
		GameplayController.GAMEPLAY_CONFIG.rumbleOptions = new RumbleOptions();
		AchievementsList.Init();
		// The KO that ends the match, so no kill feed is shown (the in-game menu is scene content).
		_world.Make("GameMode").AddComponent<GameModeHandler>().GameplayEnded = true;
		// The victim is another machine's player, whose progress this one has not got.
		BrawlerCharacterController killer = Fighter(PlayerIndex.Player1, _world.Make("Killer").AddComponent<BrawlerCharacter>());
		BrawlerCharacterController victim = Fighter(PlayerIndex.Player2, _world.Make("Victim").AddComponent<FallenFighter>());
		victim.Player.PlayerSetup.ControlledBy = CharacterControllerType.Remote;
		victim._lastOpponentHitBy = killer.Character;
		int knockOuts = 0;
		victim.OnCharacterFallout += receiver => knockOuts++;

		victim.Fallout(false);

		Assert.Equal(1, knockOuts);
		Assert.Equal(1, AchievementsList.GetAchievement("ACH_KO_DOUBLE").GetCurrentProgressCount(killer.Player.PlayerSetup.platformData));
	}

	// Falling out resets the body's moves and movement, then puts it away.
	sealed class FallenFighter : BrawlerCharacter
	{
		public override void Fallout()
		{
			enabled = false;
		}
	}
}
