using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The shared grab, its throw and the victim's held state, played as MatchTests plays a match.
/// </summary>
public class GrabTests : IDisposable
{
	// The second player's rage keys (keypad 4 and 5).
	internal const int KeyRageL2 = 260, KeyRageR2 = 261;

	private readonly MatchTests _match = new MatchTests();

	public void Dispose()
	{
		_match.Dispose();
	}

	[Fact]
	public void AGrabHoldsTheVictimTheThrowLaunchesItAndTheVictimCanBreakOut()
	{
		MatchTests.StartMatch(GameMode.Stock, PartyGameMode.NONE, CharacterControllerType.Player);
		BrawlerCharacterController grabber = MatchTests.Controller(0);
		BrawlerCharacterController victim = MatchTests.Controller(1);

		// The first player walks up to the second and grabs (dodge and attack together): the victim is held in its own
		// held move at the grabber's hand, off the ground, and stays there while the hold lasts.
		GrabTheOpponent(grabber.Character, victim.Character);
		Assert.Equal("GrabHold", grabber.Character.CurrentMove.Move.moveName);
		Assert.Same(victim.Character, grabber.GrabVictim);
		Assert.Equal("Grabbed", victim.Character.CurrentMove.Move.moveName);
		Vector3 hand = grabber.Character.HitBoxesScript.GetBodyPartPosition(BodyPart.grabPointVictim);
		MatchTests.Frames(30);
		Assert.True(victim.Character.BehaviourState.IsGrabbed);
		Assert.Equal(hand.x, victim.Character.transform.position.x, 1);
		Assert.Equal(1.2f, victim.Character.transform.position.y, 1);

		// The attack button throws: the throw's hit lets go of the victim and launches it up and away.
		MatchTests.Hold(MatchTests.KeyAttack, 2);
		StartedGame.RunUntil(() => !victim.Character.BehaviourState.IsGrabbed);
		Assert.Null(grabber.GrabVictim);
		Assert.Equal(10, victim.Damage);
		MatchTests.Frames(40);
		Assert.True(victim.Character.transform.position.x > hand.x + 1f);
		Assert.True(victim.Character.transform.position.y > 1.7f);

		// Grabbed again with its rage meter past half (a combo breaker's price), the victim breaks out with both rage
		// buttons: the grabber's move ends, the victim is free in its break-out move, and the rage is spent.
		StartedGame.RunUntil(() => victim.StunTime <= 0f && victim.Character.Movement.State.IsGrounded);
		GrabTheOpponent(grabber.Character, victim.Character);
		victim.AddRage(50);
		MatchTests.Frames(10);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRageL2, 1f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRageR2, 1f);
		MatchTests.Frames(2);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRageL2, 0f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(KeyRageR2, 0f);
		Assert.False(victim.Character.BehaviourState.IsGrabbed);
		Assert.Null(grabber.GrabVictim);
		Assert.Null(grabber.Character.CurrentMove.Move);
		Assert.Equal("GrabBreakOut", victim.Character.CurrentMove.Move.moveName);
		Assert.Equal(0f, victim.Rage);
		Assert.Equal(10, victim.Damage);
	}

	private static void GrabTheOpponent(BrawlerCharacter grabber, BrawlerCharacter victim)
	{
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight, 1f);
		StartedGame.RunUntil(() => victim.transform.position.x - grabber.transform.position.x < 1.1f);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyRight, 0f);
		MatchTests.Frames(30);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyDodge, 1f);
		MatchTests.Hold(MatchTests.KeyAttack, 2);
		Rewired.ReInput.controllers.Keyboard.SetElementValue(MatchTests.KeyDodge, 0f);
		StartedGame.RunUntil(() => victim.BehaviourState.IsGrabbed);
	}
}
