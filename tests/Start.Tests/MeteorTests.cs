using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The respawn of a knocked-out fighter, started and played as MatchTests plays a match.
/// </summary>
public class MeteorTests : IDisposable
{
	private readonly MatchTests _match = new MatchTests();

	public void Dispose()
	{
		_match.Dispose();
	}

	[Fact]
	public void AKnockedOutFighterComesBackInsideTheMeteorWhichBreaksWhenTheMoveEnds()
	{
		MatchTests.StartMatch(GameMode.Timed, PartyGameMode.NONE, CharacterControllerType.Player);
		BrawlerCharacter monkey = MatchTests.Controller(1).Character;
		Renderer body = monkey.CharacterMaterialFX.characterMeshes[0];

		// The second player walks off the right edge into the blast zone below; in a timed match they come back at the
		// level's meteor spawn point, 20 up, in the shared spawn move, hidden inside their own (the second player's)
		// meteor, which follows them.
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight2, 1f);
		StartedGame.RunUntil(() => monkey.transform.position.y < -4f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight2, 0f);
		StartedGame.RunUntil(() => monkey.CurrentMove.Move == monkey.CharacterInfo.moveSet.spawnMeteor);
		Assert.Equal(20f, monkey.transform.position.y, 0);
		Assert.True(monkey.BehaviourState.InMeteor);
		Assert.False(body.enabled);
		MatchTests.Frames(5);
		SpawnMeteor meteor = Array.Find(UnityEngine.Object.FindObjectsOfType<SpawnMeteor>(), m => Vector3.Distance(monkey.transform.position, m.transform.position) < 0.1f);
		Assert.Equal("SpawnMeteorP2", meteor.name);
		Assert.True(meteor.meteorParent.gameObject.activeSelf);
		Assert.False(meteor.explodeAirParent.gameObject.activeSelf);

		// The move ends in the air: the meteor breaks with its air explosion, the fighter shows again and is invincible
		// for the respawn's time.
		StartedGame.RunUntil(() => monkey.CurrentMove.Move != monkey.CharacterInfo.moveSet.spawnMeteor);
		Assert.False(monkey.BehaviourState.InMeteor);
		Assert.True(body.enabled);
		Assert.True(monkey.BehaviourState.IsInvincible);
		Assert.False(monkey.Movement.State.IsGrounded);
		Assert.False(meteor.meteorParent.gameObject.activeSelf);
		Assert.True(meteor.explodeAirParent.gameObject.activeSelf);
		Assert.False(meteor.explodeParent.gameObject.activeSelf);
	}
}
