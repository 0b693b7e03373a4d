/*
 * When a Drifter falls out, the character it is grabbing also falls out, before the normal fallout
 * runs.
 */
using UnityEngine;

public class DrifterCharacter : BrawlerCharacter {

	public DrifterCharacter () {

	}

	public override void Fallout () {
		BrawlerCharacter victim = Controller.GrabVictim;
		if (victim && victim.Controller && victim.enabled && victim.BehaviourState.IsGrabbed && victim.Grabber == this) {
			victim.Controller.Fallout (true);
		}

		base.Fallout ();
	}
}
