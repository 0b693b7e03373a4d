using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The walrus family's specials in a match against the monkey, played with the first player's keys: the ice fist, the
/// ice pillar, the snowball slide and the ice platform, and walrus_franky's electric fist and metal platform.
/// </summary>
public class WalrusKitTests : IDisposable
{
	// Player 1's up, down and jump keys (W, S, space).
	private const int KeyUp = 119, KeyDown = 115, KeyJump = 32;

	private readonly MatchTests _match = new MatchTests();

	public void Dispose()
	{
		_match.Dispose();
	}

	private static void Press(int key, bool down)
	{
		Rewired.ReInput.controllers.Keyboard.SetElementValue(key, down ? 1f : 0f);
	}

	// The first player walks right until the second is within the given distance.
	private static void WalkUpTo(BrawlerCharacter walker, BrawlerCharacter target, float distance)
	{
		Press(MatchTests.KeyRight, true);
		StartedGame.RunUntil(() => target.transform.position.x - walker.transform.position.x < distance);
		Press(MatchTests.KeyRight, false);
		MatchTests.Frames(20);
	}

	// A direction held with the special key, as a player presses up and B.
	private static void Special(int direction)
	{
		Press(direction, true);
		MatchTests.Hold(MatchTests.KeySpecial, 4);
		Press(direction, false);
	}

	[Fact]
	public void TheWalrusIceFistGrowsHitsAndShattersItsPillarLiftsStandsAndBreaksAndItSlidesAndBuildsIcePlatforms()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "walrus", "monkey");
		WalrusCharacter walrus = Assert.IsType<WalrusCharacter>(MatchTests.Controller(0).Character);
		BrawlerCharacter monkey = MatchTests.Controller(1).Character;
		BrawlerCharacterController victim = MatchTests.Controller(1);

		// Neutral special: the ice fist grows on the fist, punches, and shatters into the pooled explosion.
		Warlus_IceFist fist = walrus.GetComponent<Warlus_IceFist>();
		WalkUpTo(walrus, monkey, 1.2f);
		MatchTests.Hold(MatchTests.KeySpecial, 2);
		StartedGame.RunUntil(() => fist.icePercent > 0.4f);
		Assert.True(fist.icePercent < 1f && fist.iceFistRenderer.gameObject.activeSelf);
		StartedGame.RunUntil(() => victim.Damage > 0);
		Assert.Equal(1f, fist.icePercent);
		Assert.Equal(12, victim.Damage);
		StartedGame.RunUntil(() => !fist.iceFistRenderer.gameObject.activeSelf);
		IceFistExplosionFxActivator shards = UnityEngine.Object.FindObjectOfType<IceFistExplosionFxActivator>();
		Assert.Equal(1f, shards.percent);
		Assert.Equal(0f, fist.icePercent);
		// The shards burst the way the walrus faces (right here, so unturned).
		Assert.Equal(0f, Mathf.DeltaAngle(shards.transform.rotation.eulerAngles.z, 0f), 1);

		// Up special beside the monkey: the pillar rises from the pool under both, hits the monkey and lifts the walrus
		// onto its top, stands its four seconds, breaks and goes back to the pool.
		StartedGame.RunUntil(() => victim.StunTime <= 0f && monkey.Movement.State.IsGrounded);
		WalkUpTo(walrus, monkey, 1f);
		GameObject pillarPrefab = walrus.CharacterInfo.moveSet.attackMoves.First(m => m.moveName == "SpecialUp").projectiles[0].projectilePrefab;
		ObjectPool.AdvancedObjectPool pool = ObjectPool.Instance.GetPool(pillarPrefab);
		int free = pool.FreeCount;
		float hitX = monkey.transform.position.x;
		Special(KeyUp);
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count > 0);
		IceBlocksProjectile pillar = Assert.IsType<IceBlocksProjectile>(GameplayController.Instance.Projectiles[0]);
		float spawned = GameplayController.Instance.GameplayTime;
		Assert.Equal(free - 1, pool.FreeCount);
		StartedGame.RunUntil(() => victim.Damage > 12 && walrus.Movement.State.IsGrounded && walrus.transform.position.y > 1f);
		Assert.Equal(19, victim.Damage);
		Assert.Equal(2f, walrus.transform.position.y, 1);
		Assert.Same(pillar.transform, walrus.Movement.State.GroundObject.transform.parent);
		StartedGame.RunUntil(() => victim.StunTime <= 0f && monkey.Movement.State.IsGrounded && monkey.transform.position.y < 0.1f);
		Assert.True(monkey.transform.position.x > hitX + 0.5f);
		StartedGame.RunUntil(() => !pillar.ProjectileActive);
		Assert.Equal(4f, GameplayController.Instance.GameplayTime - spawned, 1);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<FxActivatorIceBlockBreak>());
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count == 0 && walrus.Movement.State.IsGrounded);
		Assert.False(pillar.gameObject.activeSelf);
		Assert.Equal(free, pool.FreeCount);

		// Another pillar: the monkey walks up to it and breaks it with two jabs (its twelve points of health).
		MatchTests.Frames(40);
		Special(KeyUp);
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count > 0);
		pillar = (IceBlocksProjectile)GameplayController.Instance.Projectiles[0];
		spawned = GameplayController.Instance.GameplayTime;
		// Once it has risen (its hit boxes only strike while it rises).
		MatchTests.Frames(60);
		Press(MatchTests.KeyLeft2, true);
		StartedGame.RunUntil(() => monkey.transform.position.x < pillar.transform.position.x + 1.1f);
		Press(MatchTests.KeyLeft2, false);
		for (int jab = 0; jab < 2; jab++)
		{
			Assert.True(pillar.ProjectileActive);
			MatchTests.Hold(MatchTests.KeyAttack2, 4);
			MatchTests.Frames(40);
		}
		Assert.False(pillar.ProjectileActive);
		Assert.True(GameplayController.Instance.GameplayTime - spawned < 4f);

		// Side special: the walrus rolls forward in its snowball, leaving an ice trail on the ground (no platform there).
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count == 0 && walrus.Movement.State.IsGrounded);
		Walrus_SpecialSprint sprint = walrus.GetComponent<Walrus_SpecialSprint>();
		float startX = walrus.transform.position.x;
		Special(MatchTests.KeyRight);
		Assert.True(sprint.snowball.gameObject.activeSelf);
		StartedGame.RunUntil(() => !walrus.CurrentMove.Move);
		Assert.False(sprint.snowball.gameObject.activeSelf);
		Assert.True(walrus.transform.position.x > startX + 2f);
		FxActivatorIceSlide trail = UnityEngine.Object.FindObjectOfType<FxActivatorIceSlide>();
		Assert.False(trail.iceTrailPlatformCollider.enabled);

		// Down special in the air: an ice platform forms under the walrus, who lands on it.
		MatchTests.Hold(KeyJump, 20);
		MatchTests.Frames(20);
		Special(KeyDown);
		StartedGame.RunUntil(() => walrus.Movement.State.IsGrounded);
		FxActivatorIceSlide platform = walrus.Movement.State.GroundObject.GetComponent<FxActivatorIceSlide>();
		Assert.NotNull(platform);
		Assert.True(platform.iceTrailPlatformCollider.enabled);
		Assert.True(walrus.transform.position.y > 2f);
	}

	[Fact]
	public void FrankysElectricFistChargesAndShowsItsCooldownAndHisPlatformHoldsHimInTheAir()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "walrus_franky", "monkey");
		WalrusFrankieCharacter franky = Assert.IsType<WalrusFrankieCharacter>(MatchTests.Controller(0).Character);
		Warlus_ElectricFist fist = franky.GetComponent<Warlus_ElectricFist>();
		UIMoveOnCooldown cooldown = InGameMenuController.Instance.uiGameplay.uiGameplayPlayerInfos[0].moveOnCooldown;

		// The fist charges through the neutral special; the charge then lasts three seconds, shown on the HUD with
		// franky's icon and running down to nothing.
		MatchTests.Frames(30);
		MatchTests.Hold(MatchTests.KeySpecial, 2);
		StartedGame.RunUntil(() => fist.electricityEffect.gameObject.activeSelf);
		StartedGame.RunUntil(() => !franky.CurrentMove.Move);
		float ended = GameplayController.Instance.GameplayTime;
		Assert.True(cooldown.gameObject.activeSelf && cooldown.HasCooldownActive);
		Assert.Same(fist.electricEffectTexture, cooldown.textureIcon.mainTexture);
		MatchTests.Frames(60);
		float fill = cooldown.textureCooldown.fillAmount;
		Assert.True(fill < 1f && fill > 0.5f);
		StartedGame.RunUntil(() => !cooldown.gameObject.activeSelf);
		Assert.Equal(3f, GameplayController.Instance.GameplayTime - ended, 1);
		Assert.False(fist.electricityEffect.gameObject.activeSelf);

		// Up special in the air: a metal platform appears under franky, who lands on it; it goes back to the pool after
		// its four seconds.
		MatchTests.Hold(KeyJump, 20);
		MatchTests.Frames(20);
		Special(KeyUp);
		StartedGame.RunUntil(() => franky.Movement.State.IsGrounded);
		ProjectileController platform = GameplayController.Instance.Projectiles.Single();
		Assert.IsType<EnvironmentManagement.Traps.SpawnPlatformProjectile>(platform);
		Assert.Same(platform.transform, franky.Movement.State.GroundObject.transform.parent);
		Assert.True(franky.transform.position.y > 2f);
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count == 0);
		Assert.False(platform.gameObject.activeSelf);
	}

	[Fact]
	public void APillarCastFacingLeftRisesUnderTheWalrusWhoStandsOnIt()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "walrus", "monkey");
		WalrusCharacter walrus = Assert.IsType<WalrusCharacter>(MatchTests.Controller(0).Character);
		StartedGame.RunUntil(() => walrus.Movement.State.IsGrounded);
		MatchTests.Hold(MatchTests.KeyLeft, 4);
		MatchTests.Frames(20);
		Assert.False(walrus.IsFacingRight);

		Special(KeyUp);
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count > 0);
		IceBlocksProjectile pillar = Assert.IsType<IceBlocksProjectile>(GameplayController.Instance.Projectiles[0]);
		StartedGame.RunUntil(() => !pillar.ProjectileActive || walrus.Movement.State.IsGrounded && walrus.transform.position.y > 1f);
		Assert.Equal(2f, walrus.transform.position.y, 1);
		Assert.Same(pillar.transform, walrus.Movement.State.GroundObject.transform.parent);
	}

	[Fact]
	public void AnIcePlatformStillShowingWhenTheMatchEndsIsNotInTheNextMatch()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "walrus", "monkey");
		Assert.IsType<WalrusCharacter>(MatchTests.Controller(0).Character);
		MatchTests.Hold(KeyJump, 20);
		MatchTests.Frames(20);
		Special(KeyDown);
		StartedGame.RunUntil(() => UnityEngine.Object.FindObjectOfType<FxActivatorIceSlide>() != null);

		// Back to the menu at once, and another match.
		_match.Dispose();
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "walrus", "monkey");
		Assert.Null(UnityEngine.Object.FindObjectOfType<FxActivatorIceSlide>());
	}
}
