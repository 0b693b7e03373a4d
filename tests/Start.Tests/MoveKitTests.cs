using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The move kits that nothing in the code ties to a hero, each on the specials of the cat it fits, played from key
/// presses in a stock match against the monkey as MatchTests plays one.
/// </summary>
public class MoveKitTests : IDisposable
{
	private readonly MatchTests _match = new MatchTests();

	public void Dispose()
	{
		_match.Dispose();
	}

	private static void Press(params int[] keys)
	{
		MatchTests.Press(2, 0, keys);
	}

	/// <summary>The keys play the named move; runs until its frame is reached.</summary>
	private static void Play(BrawlerCharacter fighter, string move, int frame, params int[] keys)
	{
		Press(keys);
		Assert.Equal(move, fighter.CurrentMove.Move ? fighter.CurrentMove.Move.moveName : null);
		StartedGame.RunUntil(() => fighter.CurrentMove.currentFrame >= frame);
	}

	private static void EndOfMove(BrawlerCharacter fighter)
	{
		StartedGame.RunUntil(() => !fighter.CurrentMove.Move);
	}

	[Fact]
	public void TheDemonsDashesAndUpSpecialTeleportUnderSandAndItsSideSpecialSmears()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "cat_demon");
		BrawlerCharacter demon = MatchTests.Controller(0).Character;
		TeleportMove teleport = demon.GetComponent<TeleportMove>();
		CharacterMaterialFXSmear materials = Assert.IsType<CharacterMaterialFXSmear>(demon.CharacterMaterialFX);
		GameObject body = teleport.meshesToHideShow[0];
		Renderer renderer = body.GetComponent<Renderer>();
		StartedGame.RunUntil(() => demon.Movement.State.IsGrounded);
		MatchTests.Frames(30);

		// Each ground dash (back, then forward, which ends turned round) hides the demon under a sand cover for its
		// middle frames and carries it over a unit and a half; it shows again, uncovered, at the end.
		foreach (int key in new[] { MatchTests.KeyLeft, MatchTests.KeyRight })
		{
			float start = demon.transform.position.x;
			Play(demon, key == MatchTests.KeyLeft ? "DashGroundB" : "DashGroundF", 4, key, MatchTests.KeyDodge);
			Assert.False(body.activeSelf);
			Assert.Contains(materials.materialSand, renderer.materials);
			EndOfMove(demon);
			Assert.True(body.activeSelf);
			Assert.DoesNotContain(materials.materialSand, renderer.materials);
			Assert.True(Mathf.Abs(demon.transform.position.x - start) > 1.5f);
			MatchTests.Frames(20);
		}
		Assert.False(demon.IsFacingRight);
		MatchTests.Hold(MatchTests.KeyRight, 2);

		// Side B rushes at the monkey two units ahead under the smear material, whose previous position trails the
		// demon's, and hits; the demon's own material is back at the end.
		Material skin = renderer.material;
		int position = Shader.PropertyToID("_Position"), previous = Shader.PropertyToID("_PrevPosition");
		Play(demon, "SandRush", 7, MatchTests.KeyRight, MatchTests.KeySpecial);
		Material smear = renderer.material;
		Assert.Equal("cat_demon_smear", smear.name);
		Assert.True(materials.smearEffectController.enabled);
		Assert.Same(demon.transform, materials.smearEffectController.TransformSmearPositionBasedOn);
		StartedGame.RunUntil(() => MatchTests.Controller(1).Damage > 0);
		Assert.Equal(10, MatchTests.Controller(1).Damage);
		Assert.True(smear.GetVector(position).x - smear.GetVector(previous).x > 0.2f);
		EndOfMove(demon);
		Assert.Same(skin, renderer.material);
		Assert.False(materials.smearEffectController.enabled);

		// Up B in a jump: the demon, under sand, vanishes from frame 6 to 24 while it is carried up and forward, and
		// shows again uncovered.
		StartedGame.RunUntil(() => demon.Movement.Velocity.x == 0f);
		Press(DashTests.KeyJump);
		StartedGame.RunUntil(() => demon.transform.position.y > 0.5f);
		Play(demon, "SandTeleport", 6, DashTests.KeyUp, MatchTests.KeySpecial);
		Vector3 from = demon.transform.position;
		Assert.False(body.activeSelf);
		Assert.Contains(materials.materialSand, renderer.materials);
		StartedGame.RunUntil(() => demon.CurrentMove.currentFrame >= 24);
		Assert.True(body.activeSelf);
		Assert.True(demon.transform.position.x - from.x > 2f);
		Assert.True(demon.transform.position.y - from.y > 3f);
		EndOfMove(demon);
		Assert.DoesNotContain(materials.materialSand, renderer.materials);
	}

	[Fact]
	public void TheInsectsAirSpecialGlidesDownSlowlyAndItsWingsFollowGroundGlideAndStun()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "cat_insect");
		BrawlerCharacter insect = MatchTests.Controller(0).Character;
		Animator wings = insect.GetComponentInChildren<WingsAnimator>(false).wingsAnimator;
		int glide = Animator.StringToHash("Glide"), grounded = Animator.StringToHash("Grounded");
		int retract = Animator.StringToHash("Retract");
		StartedGame.RunUntil(() => insect.Movement.State.IsGrounded);
		MatchTests.Frames(30);
		Assert.True(Flag(wings, grounded));

		// B while falling from a jump glides: the fall holds at 1.5 units a second until the insect lands, once in
		// that airtime, with the wings spread in the glide.
		Press(DashTests.KeyJump);
		StartedGame.RunUntil(() => insect.Movement.Velocity.y < 0f);
		Assert.False(Flag(wings, grounded));
		Assert.False(Flag(wings, glide));
		Play(insect, "Air Glide", 10, MatchTests.KeySpecial);
		Assert.True(Flag(wings, glide));
		Assert.Equal(-1.5f, insect.Movement.Velocity.y, 3);
		Assert.Equal(1, insect.Movement.AirSecondarySpecialMoveCount);
		float height = insect.transform.position.y;
		MatchTests.Frames(20);
		Assert.Equal(-1.5f, insect.Movement.Velocity.y, 3);
		Assert.InRange(height - insect.transform.position.y, 0.2f, 0.3f);
		StartedGame.RunUntil(() => insect.Movement.State.IsGrounded);
		MatchTests.Frames(2);
		Assert.False(insect.CurrentMove.Move);
		Assert.False(Flag(wings, glide));
		Assert.True(Flag(wings, grounded));
		Assert.Equal(0, insect.Movement.AirSecondarySpecialMoveCount);

		// The monkey walks up and jabs: the insect's wings fold while it is stunned.
		BrawlerCharacter monkey = MatchTests.Controller(1).Character;
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft2, 1f);
		StartedGame.RunUntil(() => monkey.transform.position.x - insect.transform.position.x < 1.1f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft2, 0f);
		MatchTests.Frames(30);
		Assert.False(Flag(wings, retract));
		MatchTests.Hold(MatchTests.KeyAttack2, 2);
		StartedGame.RunUntil(() => MatchTests.Controller(0).StunTime > 0f);
		MatchTests.Frames(1);
		Assert.True(Flag(wings, retract));
	}

	[Fact]
	public void TheDruidsUpSpecialFliesItAsAChickenThatFacesItsFlight()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "cat_druid");
		BrawlerCharacter druid = MatchTests.Controller(0).Character;
		ChickenActivator chicken = druid.GetComponent<ChickenActivator>();
		GameObject mesh = chicken.customMeshesToEnable[0];
		Renderer body = druid.CharacterMaterialFX.characterMeshes[0];
		StartedGame.RunUntil(() => druid.Movement.State.IsGrounded);
		MatchTests.Frames(30);

		// Up B in a jump: from frame 2 the chicken shows in place of the druid's body, and the chicken's blend follows
		// the angle of its flight, up and forward as the flutter lifts it, then down as it falls, until frame 34.
		Press(DashTests.KeyJump);
		StartedGame.RunUntil(() => druid.transform.position.y > 0.5f);
		float height = druid.transform.position.y;
		Play(druid, "ChickenFlight", 5, DashTests.KeyUp, MatchTests.KeySpecial);
		Assert.True(mesh.activeSelf);
		Assert.False(body.enabled);
		Assert.InRange(chicken.chickenAnimator.GetFloat(AnimationHash.moveBlendParam), 50f, 60f);
		StartedGame.RunUntil(() => druid.CurrentMove.currentFrame >= 30);
		Assert.True(mesh.activeSelf);
		Assert.InRange(chicken.chickenAnimator.GetFloat(AnimationHash.moveBlendParam), 300f, 320f);
		Assert.True(druid.transform.position.y - height > 1.5f);
		StartedGame.RunUntil(() => druid.CurrentMove.currentFrame >= 34);
		Assert.False(mesh.activeSelf);
		Assert.True(body.enabled);
	}

	[Fact]
	public void TheCatsWhipStrikesWithItsTrailExplodesItsBallAndGrabsAndPullsUnderACameraAnimation()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player, 4, "cat");
		BrawlerCharacter cat = MatchTests.Controller(0).Character;
		BrawlerCharacter monkey = MatchTests.Controller(1).Character;
		WhipController strike = cat.GetComponent<WhipController>();
		WhipControllerExplode ball = cat.GetComponent<WhipControllerExplode>();
		WhipGrabber grab = cat.GetComponent<WhipGrabber>();
		Com.LuisPedroFonseca.ProCamera2D.ProCamera2D camera = GameplayController.Instance.ProCameraController;
		StartedGame.RunUntil(() => cat.Movement.State.IsGrounded);
		MatchTests.Frames(30);

		// Side B: the whip takes the fist's place from frame 4 to 16, its trail shows with sparks at its points from
		// frame 5, and it hits the monkey two units ahead; the trail fades out after the move.
		GameObject trail = strike.whipTrail.MeshRenderers[0].gameObject;
		Play(cat, "WhipStrike", 6, MatchTests.KeyRight, MatchTests.KeySpecial);
		Assert.True(strike.whip.activeSelf);
		Assert.False(strike.fist.activeSelf);
		Assert.True(trail.activeSelf);
		Assert.NotNull(strike.whipSpawningParticles.whipPoints[0].GetComponentInChildren<FxActivator>(false));
		StartedGame.RunUntil(() => MatchTests.Controller(1).Damage > 0);
		Assert.Equal(9, MatchTests.Controller(1).Damage);
		EndOfMove(cat);
		Assert.False(strike.whip.activeSelf);
		Assert.True(strike.fist.activeSelf);
		StartedGame.RunUntil(() => !trail.activeSelf);

		// Neutral B with the monkey back nearly three units off: the whip's hand flies out and catches it, and the pull
		// that follows drags it in, held, to arm's length under the move's camera animation; it is let go at the end.
		StartedGame.RunUntil(() => MatchTests.Controller(1).StunTime <= 0f && monkey.Movement.State.IsGrounded);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft2, 1f);
		StartedGame.RunUntil(() => monkey.transform.position.x - cat.transform.position.x < 3.3f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyLeft2, 0f);
		MatchTests.Frames(20);
		Assert.True(monkey.transform.position.x - cat.transform.position.x > 2.8f);
		Press(MatchTests.KeySpecial);
		StartedGame.RunUntil(() => cat.CurrentMove.Move && cat.CurrentMove.Move.moveName == "WhipGrabPull");
		Assert.Equal(12, MatchTests.Controller(1).Damage);
		Assert.Same(monkey, cat.Controller.GrabVictim);
		Assert.True(monkey.BehaviourState.IsGrabbed);
		StartedGame.RunUntil(() => cat.CurrentMove.currentFrame >= 10);
		Assert.InRange(monkey.transform.position.x - cat.transform.position.x, 1.8f, 2.2f);
		Assert.Equal(grab.whipEndDummy.position.x, monkey.charPelvis.position.x, 0);
		CameraAnimation animation = UnityEngine.Object.FindObjectOfType<CameraAnimation>();
		Assert.True(animation.anim.IsPlaying("WhipGrabCamera"));
		Assert.Same(cat.Controller, camera.GetCameraOwner());
		Assert.True(Vector3.Distance(animation.posTransform.position, camera.XForm.position) < 0.1f);
		EndOfMove(cat);
		Assert.Null(cat.Controller.GrabVictim);
		Assert.False(monkey.BehaviourState.IsGrabbed);
		Assert.Equal(Animator.StringToHash("fist"), grab.handAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash);
		StartedGame.RunUntil(() => camera.GetCameraOwner() == null && !animation);

		// Down B: the ball at the whip's tip hits the monkey with the sweet spot and explodes; the exploded ball goes
		// with the whip.
		Play(cat, "WhipBall", 5, DashTests.KeyDown, MatchTests.KeySpecial);
		Assert.True(ball.whipBall.activeInHierarchy);
		StartedGame.RunUntil(() => MatchTests.Controller(1).Damage > 12);
		Assert.Equal(24, MatchTests.Controller(1).Damage);
		Assert.False(ball.whipBall.activeInHierarchy);
		Assert.True(ball.whipBallExploded.activeInHierarchy);
		StartedGame.RunUntil(() => cat.CurrentMove.currentFrame >= 18);
		Assert.False(ball.whip.activeSelf);
		Assert.False(ball.whipBallExploded.activeInHierarchy);
	}

	// The animator's bool parameter as the wings set it (the engine stand-in keeps parameters without a getter).
	private static bool Flag(Animator animator, int id)
	{
		bool value;
		return ((System.Collections.Generic.Dictionary<int, bool>)typeof(Animator).GetField("_bools", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(animator)).TryGetValue(id, out value) && value;
	}
}
