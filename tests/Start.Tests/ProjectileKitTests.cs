using System;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

/// <summary>
/// The projectile kits of the heroes that hold the projectile classes no code ties to a hero, in a match played from
/// key presses against a monkey: each projectile fires, travels, hits with damage and knockback (or ends as its class
/// ends it) and goes back to its pool.
/// </summary>
public class ProjectileKitTests : IDisposable
{
	// Player 1's down and jump keys (S, space).
	private const int KeyDown = 115, KeyJump = 32;

	private readonly MatchTests _match = new MatchTests();

	public void Dispose()
	{
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft2, 0f);
		_match.Dispose();
	}

	[Fact]
	public void TheRobohawksStickyBombsWaitOnTheGroundAndItsGrenadeBouncesBeforeItExplodes()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "hawk_robohawk");
		BrawlerCharacter robohawk = MatchTests.Controller(0).Character;
		BrawlerCharacter monkey = MatchTests.Controller(1).Character;
		MonkeyWalks(MatchTests.KeyRight2, () => monkey.transform.position.x > 4f);

		// Side B: the bomb arcs forward, lands and waits where it lies, with its electricity on, until the monkey
		// walks into it: it explodes on the ground and knocks the monkey back.
		StickyBombProjectile bomb = Cast<StickyBombProjectile>(MatchTests.KeyRight, MatchTests.KeySpecial);
		Assert.Equal(CameoCapturedProjectileType.CondorStickyBomb, bomb.cameoCapturedType);
		StartedGame.RunUntil(() => bomb.fxOnGroundWait.gameObject.activeSelf);
		Vector3 landed = bomb.CurrentPosition;
		Assert.True(landed.x > 0f);
		Assert.InRange(landed.y, 0f, 0.5f);
		Assert.True(bomb.hitEnvironmentFX.gameObject.activeSelf);
		Assert.False(bomb.mainProjectileFX.gameObject.activeSelf);
		MatchTests.Frames(30);
		Assert.Equal(landed, bomb.CurrentPosition);
		MonkeyWalks(MatchTests.KeyLeft2, () => MatchTests.Controller(1).Damage > 0);
		Assert.Equal(9, MatchTests.Controller(1).Damage);
		Assert.True(bomb.hitConfirmOnGround.gameObject.activeSelf);
		BackToThePool(bomb);
		StartedGame.RunUntil(() => MatchTests.Controller(1).StunTime <= 0f && monkey.Movement.State.IsGrounded);
		Assert.True(monkey.transform.position.x > landed.x + 0.5f);

		// In the air the throw trails a jet that turns with the robohawk's motion (down behind it as it rises, up as
		// it falls); the air bomb flies straight down ahead, sticks where it lands and blows up when its time ends.
		MatchTests.Hold(KeyJump, 2);
		StickyBombAirProjectile airBomb = Cast<StickyBombAirProjectile>(MatchTests.KeyRight, MatchTests.KeySpecial);
		FxMovementFollowActivator jet = UnityEngine.Object.FindObjectOfType<FxMovementFollowActivator>();
		Assert.True(robohawk.Movement.Velocity.y > 1f);
		Assert.InRange(Mathf.DeltaAngle(jet.transform.rotation.eulerAngles.z, 270f), -10f, 10f);
		StartedGame.RunUntil(() => robohawk.Movement.Velocity.y < -1f);
		MatchTests.Frames(1);
		Assert.InRange(Mathf.DeltaAngle(jet.transform.rotation.eulerAngles.z, 90f), -10f, 10f);
		Assert.True(airBomb.MovementForce.x > 0f && airBomb.MovementForce.y < 0f);
		StartedGame.RunUntil(() => !airBomb.ProjectileActive);
		Assert.True(airBomb.hitEnvironmentFX.gameObject.activeSelf);
		Assert.InRange(airBomb.CurrentPosition.y, 0f, 0.5f);
		BackToThePool(airBomb);
		StartedGame.RunUntil(() => robohawk.Movement.State.IsGrounded && !robohawk.CurrentMove.Move);

		// Down B, thrown away from the monkey: the grenade, its fuse turned along its flight, lands, bounces up
		// lower each time, and explodes once it has settled.
		MatchTests.Hold(MatchTests.KeyLeft, 3);
		ProjectileBouncingController grenade = Cast<ProjectileBouncingController>(KeyDown, MatchTests.KeySpecial);
		Assert.Equal(CameoCapturedProjectileType.CondorBouncingGrenade, grenade.cameoCapturedType);
		Transform fuse = grenade.mainProjectileFX.transform;
		Assert.IsType<FxSelfMovementFollowActivator>(grenade.mainProjectileFX);
		StartedGame.RunUntil(() => grenade.MovementForce.y < -3f);
		Assert.True(Vector3.Angle(fuse.forward, grenade.MovementForce) < 15f);
		StartedGame.RunUntil(() => grenade.hitEnvironmentFX.gameObject.activeSelf);
		StartedGame.RunUntil(() => grenade.MovementForce.y > 0f);
		float bounce = grenade.MovementForce.y;
		StartedGame.RunUntil(() => grenade.MovementForce.y < 0f);
		StartedGame.RunUntil(() => grenade.MovementForce.y > 0f || !grenade.ProjectileActive);
		Assert.True(grenade.MovementForce.y < bounce);
		StartedGame.RunUntil(() => !grenade.ProjectileActive);
		Assert.True(grenade.hitConfirmFX[0].gameObject.activeSelf);
		Assert.Equal(0.5f, grenade.CurrentPosition.y, 2);
		Assert.True(grenade.MovementForce.magnitude <= grenade.minForceToConsiderABounce);
		BackToThePool(grenade);
		Assert.Equal(9, MatchTests.Controller(1).Damage);
	}

	[Fact]
	public void TheAmericanEaglesFireworksFlyHarmlessToTheirMarkAndBurstThere()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "hawk_american_eagle");
		BrawlerCharacter monkey = MatchTests.Controller(1).Character;
		MonkeyWalks(MatchTests.KeyRight2, () => monkey.transform.position.x > 0.3f);

		// B: the crosshair flies level through the monkey without hurting it, then, while the eagle's move lasts,
		// stops and bursts in trails of sparks that hit the monkey around it.
		CrosshairExplodeProjectile fireworks = Cast<CrosshairExplodeProjectile>(MatchTests.KeySpecial);
		Assert.Equal(CameoCapturedProjectileType.SenatorFireworks, fireworks.cameoCapturedType);
		float height = fireworks.CurrentPosition.y;
		StartedGame.RunUntil(() => fireworks.CurrentPosition.x > monkey.transform.position.x - 1.2f);
		Assert.False(fireworks.largeExplosion.gameObject.activeSelf);
		Assert.Equal(0, MatchTests.Controller(1).Damage);
		StartedGame.RunUntil(() => fireworks.largeExplosion.gameObject.activeSelf);
		Assert.IsType<FxActivatorWithSmoothTrails>(fireworks.largeExplosion);
		Assert.Equal("SpecialNeutral", MatchTests.Controller(0).Character.CurrentMove.Move.moveName);
		Assert.Equal(Vector3.zero, fireworks.MovementForce);
		Assert.Equal(height, fireworks.CurrentPosition.y, 3);
		StartedGame.RunUntil(() => MatchTests.Controller(1).Damage > 0);
		Assert.Equal(12, MatchTests.Controller(1).Damage);
		BackToThePool(fireworks);
		Assert.False(fireworks.largeExplosion.gameObject.activeSelf);
		StartedGame.RunUntil(() => MatchTests.Controller(1).StunTime <= 0f && monkey.Movement.State.IsGrounded);
		Assert.True(monkey.transform.position.x > 1f);
	}

	[Fact]
	public void ThePlagueHawksPoisonRainGrowsDownToItsVictimAndItsCalledThunderStrikesFromAbove()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "hawk_plague");
		// The debug drawer of hit boxes that the gameplay scene holds, which the rain asks whether to draw its column.
		new GameObject("HitBoxDrawerManager").AddComponent(typeof(GameplayController).Assembly.GetType("HitBoxDrawerManager"));
		BrawlerCharacter plague = MatchTests.Controller(0).Character;
		BrawlerCharacter monkey = MatchTests.Controller(1).Character;
		MatchTests.Frames(30);

		// Down B: a cloud drifts forward above the monkey, stops, and rains down one step at a time until the rain
		// reaches the monkey, which it poisons.
		PoisonRainProjectile rain = Cast<PoisonRainProjectile>(KeyDown, MatchTests.KeySpecial);
		Assert.True(rain.CurrentPosition.y > 3f);
		StartedGame.RunUntil(() => rain.MovementForce == Vector3.zero);
		Assert.True(rain.thunderParticles[0].gameObject.activeInHierarchy);
		Assert.Equal(ParticleSystemOverlapAction.Callback, rain.thunderParticles[0].trigger.enter);
		Assert.Equal(0, MatchTests.Controller(1).Damage);
		StartedGame.RunUntil(() => MatchTests.Controller(1).Damage > 0);
		Assert.Equal(5, MatchTests.Controller(1).Damage);
		Assert.True(monkey.BehaviourState.IsPoisoned);
		BackToThePool(rain);
		Assert.False(rain.thunderParticles[0].gameObject.activeSelf);
		StartedGame.RunUntil(() => MatchTests.Controller(1).Damage > 5);

		// Forward B calls thunder: the cloud hangs three units ahead and strikes straight down to the ground, and
		// the bolt hits the monkey below it.
		StartedGame.RunUntil(() => MatchTests.Controller(1).StunTime <= 0f && monkey.Movement.State.IsGrounded);
		int damage = MatchTests.Controller(1).Damage;
		ThunderProjectile thunder = Cast<ThunderProjectile>(MatchTests.KeyRight, MatchTests.KeySpecial);
		MoveInfo call = plague.CurrentMove.Move;
		Assert.Same(plague.GetComponent<CallThunderMove>(), plague.MovesHelper.GetCustomMoveLogic(call));
		Vector3 cloud = thunder.CurrentPosition;
		Assert.Equal(plague.transform.position.x + 3f, cloud.x, 2);
		StartedGame.RunUntil(() => thunder.thunderStrike.gameObject.activeSelf);
		Assert.Equal(0f, thunder.hitEnvironmentFX.transform.position.y, 2);
		Assert.Equal(ParticleSystemOverlapAction.Kill, thunder.thunderParticles[0].trigger.enter);
		StartedGame.RunUntil(() => MatchTests.Controller(1).Damage >= damage + 11);
		Assert.Equal(cloud, thunder.CurrentPosition);
		BackToThePool(thunder);
	}

	[Fact]
	public void TheHedgehogsVoltSpikeLiesSparkingInTheGroundAndDischarges()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "hedgehog");
		BrawlerCharacter monkey = MatchTests.Controller(1).Character;
		MonkeyWalks(MatchTests.KeyRight2, () => monkey.transform.position.x > 4f);

		// Side B: the spike arcs forward and sticks in the ground, its sparks arcing from its tip, until the monkey
		// walks into it and it discharges.
		ElectricSpearProjectile spike = Cast<ElectricSpearProjectile>(MatchTests.KeyRight, MatchTests.KeySpecial);
		Assert.Equal(CameoCapturedProjectileType.VoltSpike, spike.cameoCapturedType);
		StartedGame.RunUntil(() => spike.hitEnvironmentFX.gameObject.activeSelf);
		FxElectricityFollowPoints sparks = Assert.IsType<FxElectricityFollowPoints>(spike.hitEnvironmentFX);
		ParticleSystemParticlesFollowPoints arcs = sparks.particleSystemsParticlesFollowPoints[0];
		MatchTests.Frames(1);
		Assert.Equal(arcs.particleSystemsOrigin.position, arcs.transform.position);
		Assert.True(arcs.transform.position.y < spike.CurrentPosition.y);
		MonkeyWalks(MatchTests.KeyLeft2, () => MatchTests.Controller(1).Damage > 0);
		Assert.Equal(8, MatchTests.Controller(1).Damage);
		Assert.True(spike.hitConfirmOnGround.gameObject.activeSelf);
		Assert.False(spike.hitConfirmFX[0].gameObject.activeSelf);
		BackToThePool(spike);

		// Thrown the other way, where no one stands, it lies there until its time ends and discharges.
		MatchTests.Hold(MatchTests.KeyLeft, 3);
		spike = Cast<ElectricSpearProjectile>(MatchTests.KeyLeft, MatchTests.KeySpecial);
		StartedGame.RunUntil(() => spike.hitEnvironmentFX.gameObject.activeSelf);
		Assert.False(spike.hitConfirmOnGround.gameObject.activeSelf);
		StartedGame.RunUntil(() => !spike.ProjectileActive);
		Assert.True(spike.hitConfirmOnGround.gameObject.activeSelf);
		BackToThePool(spike);
		Assert.Equal(8, MatchTests.Controller(1).Damage);
	}

	[Fact]
	public void TheWrestlersIceShotFreezesItsVictimAndTheTutorialsFreezeLessonFinishes()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "wrestler");
		BrawlerCharacterController victim = MatchTests.Controller(1);
		// The tutorial's lesson as its FSM (editor content, not in this repo) runs it: wait for the monkey to be frozen.
		PlayMakerFSM lesson = new GameObject("Tutorial").AddComponent<PlayMakerFSM>();
		lesson.Fsm.AddState("Frozen", new WaitToGetFrozenByIceProjectile { victim = new FsmObject { Value = victim } })
			.AddTransition(FsmEvent.Finished, "Done");
		lesson.Fsm.AddState("Done");
		MatchTests.Frames(30);
		Assert.Equal("Frozen", lesson.Fsm.ActiveState.Name);

		// B: the ice shot flies level into the monkey, hits it and freezes it where it stands for a second; then the
		// knockback carries it away.
		IceFreezeProjectile shot = Cast<IceFreezeProjectile>(MatchTests.KeySpecial);
		float height = shot.CurrentPosition.y;
		StartedGame.RunUntil(() => victim.Damage > 0);
		Assert.Equal(height, shot.CurrentPosition.y, 3);
		Assert.Equal(6, victim.Damage);
		Assert.True(victim.Character.CharacterMaterialFX.IsFrozen);
		Assert.True(GameplayController.Instance.GetFreezeData(victim.Character).IsVictim);
		MatchTests.Frames(1);
		Assert.Equal("Done", lesson.Fsm.ActiveState.Name);
		BackToThePool(shot);
		float frozenAt = victim.Character.transform.position.x;
		int frame = Time.frameCount;
		StartedGame.RunUntil(() => !victim.Character.CharacterMaterialFX.IsFrozen);
		Assert.InRange(Time.frameCount - frame, 60, 200);
		Assert.Null(GameplayController.Instance.GetFreezeData(victim.Character));
		StartedGame.RunUntil(() => victim.StunTime <= 0f && victim.Character.Movement.State.IsGrounded);
		Assert.True(victim.Character.transform.position.x > frozenAt + 0.5f);
	}

	/// <summary>The second player walks with the given key held until the condition holds.</summary>
	private static void MonkeyWalks(int key, Func<bool> until)
	{
		Rewired.ReInput.controllers.Keyboard.SetElementValue(key, 1f);
		StartedGame.RunUntil(until);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(key, 0f);
		MatchTests.Frames(30);
	}

	/// <summary>The first player presses the keys together; the special they play casts its projectile from its pool.</summary>
	private static T Cast<T>(params int[] keys) where T : ProjectileController
	{
		foreach (int key in keys)
		{
			Rewired.ReInput.controllers.Keyboard.SetElementValue(key, 1f);
		}
		MatchTests.Frames(3);
		foreach (int key in keys)
		{
			Rewired.ReInput.controllers.Keyboard.SetElementValue(key, 0f);
		}
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count > 0);
		T projectile = Assert.IsType<T>(GameplayController.Instance.Projectiles[0]);
		Assert.True(projectile.ProjectileActive);
		return projectile;
	}

	/// <summary>Once done, the projectile leaves play for its pool.</summary>
	private static void BackToThePool(ProjectileController projectile)
	{
		ObjectPool.AdvancedObjectPool pool = ObjectPool.Instance.Pools[projectile.ProjectileInfo.projectilePrefab];
		int free = pool.FreeCount;
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count == 0);
		Assert.Equal(free + 1, pool.FreeCount);
		Assert.False(projectile.gameObject.activeSelf);
	}
}
