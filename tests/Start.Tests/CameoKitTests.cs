using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Cameo's own kit in a match, played from key presses: its own projectile while it holds none, its tongue that
/// catches an enemy's projectile (or, in the air, a ledge), and its special that then fires that kind back.
/// </summary>
public class CameoKitTests : IDisposable
{
	// The first player's jump key (space) and the second player's down and special keys (down arrow, keypad 2).
	private const int KeyJump = 32, KeyDown2 = 274, KeySpecial2 = 258;

	private readonly MatchTests _match = new MatchTests();

	public void Dispose()
	{
		foreach (int key in new[] { MatchTests.KeyRight, MatchTests.KeyLeft, MatchTests.KeySpecial })
		{
			Rewired.ReInput.controllers.Keyboard.SetElementValue(key, 0f);
		}
		_match.Dispose();
	}

	private static void Press(params int[] keys)
	{
		MatchTests.Press(3, 0, keys);
	}

	/// <summary>The keys play the fighter's special, which casts a projectile of its own.</summary>
	private static ProjectileController Fire(BrawlerCharacter fighter, params int[] keys)
	{
		Press(keys);
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Exists(p => p.Owner == fighter && p.ProjectileActive));
		return GameplayController.Instance.Projectiles.Find(p => p.Owner == fighter && p.ProjectileActive);
	}

	[Fact]
	public void TheTongueCatchesAnEnemysProjectileOrALedgeAndTheSpecialFiresTheCaughtKindBackInsteadOfItsOwn()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "cameo", "frog_mexican");
		CameoCharacter cameo = Assert.IsType<CameoCharacter>(MatchTests.Controller(0).Character);
		BrawlerCharacter mex = MatchTests.Controller(1).Character;
		Cameo_ProjectileCapture tongue = cameo.GetComponent<Cameo_ProjectileCapture>();
		MatchTests.Frames(30);

		// Holding nothing, B spits cameo's own water (of a kind another cameo could catch).
		ProjectileController water = Fire(cameo, MatchTests.KeySpecial);
		Assert.Equal("SpecialNeutral", cameo.CurrentMove.Move.moveName);
		Assert.Equal(CameoCapturedProjectileType.YookaWater, water.cameoCapturedType);
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count == 0 && !cameo.CurrentMove.Move);

		// Apart and face to face, the frog throws its hat at cameo; once it is within reach, forward and B shoot the
		// tongue, which catches it at its grab frame: the hat stops, cameo holds its kind, and the tongue pulls it to
		// cameo's mouth, where it goes back to its pool and the frog's own hat is back on its head.
		MatchTests.Hold(MatchTests.KeyLeft, 40);
		MatchTests.Hold(MatchTests.KeyRight, 2);
		MatchTests.Hold(MatchTests.KeyLeft2, 2);
		MatchTests.Frames(20);
		ProjectileController hat = Fire(mex, KeySpecial2);
		GameObject frogsHat = mex.HitBoxesScript.GetBodyPartTransform(BodyPart.custom1).gameObject;
		Assert.False(frogsHat.activeSelf);
		ObjectPool.AdvancedObjectPool pool = ObjectPool.Instance.GetPool(hat.ProjectileInfo.projectilePrefab);
		int free = pool.FreeCount;
		StartedGame.RunUntil(() => hat.CurrentPosition.x - cameo.transform.position.x < 4.5f);
		Press(MatchTests.KeyRight, MatchTests.KeySpecial);
		StartedGame.RunUntil(() => cameo.CapturedProjectileType != CameoCapturedProjectileType.none);
		Assert.Equal("CameoTongue", cameo.CurrentMove.Move.moveName);
		Assert.Equal(tongue.startFlyFrame, cameo.CurrentMove.currentFrame);
		Assert.Equal(CameoCapturedProjectileType.MexBoomerangHat, cameo.CapturedProjectileType);
		Assert.False(hat.ProjectileActive);
		Assert.True(tongue.tongueCurve.gameObject.activeSelf);
		float caught = hat.CurrentPosition.x;
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count == 0);
		Assert.True(caught - hat.CurrentPosition.x > 1.5f);
		Assert.True(Vector3.Distance(hat.CurrentPosition, tongue.GetCurrentTonguePosition()) < 0.5f);
		Assert.Equal(free + 1, pool.FreeCount);
		Assert.True(frogsHat.activeSelf);
		StartedGame.RunUntil(() => !cameo.CurrentMove.Move && !tongue.tongueCurve.gameObject.activeSelf);

		// Now B fires a hat of cameo's own instead of the water, and it hits the frog.
		float damage = MatchTests.Controller(1).Damage;
		ProjectileController thrown = Fire(cameo, MatchTests.KeySpecial);
		Assert.Equal("CameoCapturedShot", cameo.CurrentMove.Move.moveName);
		Assert.IsType<MexicanHatProjectile>(thrown);
		Assert.Same(hat.ProjectileInfo.projectilePrefab, thrown.ProjectileInfo.projectilePrefab);
		StartedGame.RunUntil(() => MatchTests.Controller(1).Damage > damage);
		Assert.Equal(damage + 8, MatchTests.Controller(1).Damage);
		Assert.Equal(CameoCapturedProjectileType.MexBoomerangHat, cameo.CapturedProjectileType);

		// Off the left edge, three units out and below the ledge, facing the stage, forward and B in the air catch the
		// ledge with the tongue: cameo flies up along it and hangs on the ledge.
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft, 1f);
		StartedGame.RunUntil(() => cameo.transform.position.x < -8.5f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft, 0f);
		MatchTests.Frames(20);
		MatchTests.Hold(MatchTests.KeyRight, 2);
		MatchTests.Frames(20);
		Press(KeyJump);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft, 1f);
		StartedGame.RunUntil(() => cameo.transform.position.y < -2.5f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft, 0f);
		Assert.True(cameo.transform.position.x < -13f);
		Press(MatchTests.KeyRight, MatchTests.KeySpecial);
		Assert.Equal("CameoTongueAir", cameo.CurrentMove.Move.moveName);
		StartedGame.RunUntil(() => cameo.CurrentMove.Move == cameo.CharacterInfo.moveSet.ledgeGrab);
		Assert.Same(GameplayController.Instance.LedgeGrabPoints.Find(l => l.direction < 0), cameo.Movement.State.LedgeGrabPoint);
		MatchTests.Frames(20);
		Assert.Equal(0f, cameo.transform.position.y, 2);
	}

	[Fact]
	public void AProjectileHitsAndGoesBackToItsPoolAReflectorTurnsItBackAndCameoCatchesItAndFiresItBack()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "cameo", "drifter");
		CameoCharacter cameo = Assert.IsType<CameoCharacter>(MatchTests.Controller(0).Character);
		BrawlerCharacterController drifter = MatchTests.Controller(1);
		MatchTests.Frames(30);

		// Cameo's water, taken from its pool, hits the drifter two units ahead with its damage and knocks it away; done,
		// it leaves play and goes back to the pool.
		ProjectileController water = Fire(cameo, MatchTests.KeySpecial);
		ObjectPool.AdvancedObjectPool pool = ObjectPool.Instance.GetPool(water.ProjectileInfo.projectilePrefab);
		int free = pool.FreeCount;
		float hit = drifter.Character.transform.position.x;
		StartedGame.RunUntil(() => drifter.Damage > 0);
		Assert.Equal(7, drifter.Damage);
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count == 0);
		Assert.Equal(free + 1, pool.FreeCount);
		Assert.False(water.gameObject.activeSelf);
		StartedGame.RunUntil(() => drifter.StunTime <= 0f && drifter.Character.Movement.State.IsGrounded);
		Assert.True(drifter.Character.transform.position.x > hit + 1f);

		// Further apart and face to face, cameo spits again and the drifter's reflector (down and B) turns the water
		// back just before it: the water leaves play, and one of the drifter's own, stronger and faster, flies at cameo.
		MatchTests.Hold(MatchTests.KeyLeft, 40);
		MatchTests.Hold(MatchTests.KeyRight, 2);
		MatchTests.Hold(MatchTests.KeyLeft2, 2);
		MatchTests.Frames(20);
		water = Fire(cameo, MatchTests.KeySpecial);
		StartedGame.RunUntil(() => drifter.Character.transform.position.x - water.CurrentPosition.x < 2f);
		ProjectileController back = Fire(drifter.Character, KeyDown2, KeySpecial2);
		Assert.Equal("Reflector", drifter.Character.CurrentMove.Move.moveName);
		Assert.False(water.ProjectileActive);
		Assert.Same(water.ProjectileInfo.projectilePrefab, back.ProjectileInfo.projectilePrefab);
		Assert.Equal(-10.8f, back.MovementForce.x, 3);
		Assert.Equal(8.4f, back.ProjectileInfo.damageOnHit, 3);

		// Cameo's tongue catches the reflected water before it hits: cameo holds its kind, and B lobs it back at the
		// drifter.
		StartedGame.RunUntil(() => !cameo.CurrentMove.Move && back.CurrentPosition.x - cameo.transform.position.x < 4.5f);
		Press(MatchTests.KeyRight, MatchTests.KeySpecial);
		StartedGame.RunUntil(() => cameo.CapturedProjectileType != CameoCapturedProjectileType.none);
		Assert.Equal(CameoCapturedProjectileType.YookaWater, cameo.CapturedProjectileType);
		Assert.False(back.ProjectileActive);
		StartedGame.RunUntil(() => GameplayController.Instance.Projectiles.Count == 0 && !cameo.CurrentMove.Move);
		Assert.Equal(0, MatchTests.Controller(0).Damage);
		ProjectileController lobbed = Fire(cameo, MatchTests.KeySpecial);
		Assert.Equal("CameoCapturedLob", cameo.CurrentMove.Move.moveName);
		Assert.Same(water.ProjectileInfo.projectilePrefab, lobbed.ProjectileInfo.projectilePrefab);
		StartedGame.RunUntil(() => drifter.Damage > 7);
		Assert.Equal(15, drifter.Damage);
	}
}
