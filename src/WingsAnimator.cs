/*
 * Mirrors a brawler's state onto a separate wings Animator every LateUpdate. The wings retract
 * while the brawler is stunned, show grounded while it collides below, and glide only while it is
 * airborne during a move named Air Glide or Air Glide Start.
 */
using UnityEngine;

public class WingsAnimator : MonoBehaviour
{
	public BrawlerCharacter brawlerCharacter;

	public Animator wingsAnimator;

	private int _hashRetract;

	private int _hashGrounded;

	private int _hashGlide;

	private void Awake()
	{
		_hashRetract = Animator.StringToHash("Retract");
		_hashGrounded = Animator.StringToHash("Grounded");
		_hashGlide = Animator.StringToHash("Glide");
	}

	private void LateUpdate()
	{
		// Until a character with a controller is assigned, nothing is set, so the wing parameters
		// keep their last values.
		if ((bool)brawlerCharacter && brawlerCharacter.Controller != null)
		{
			wingsAnimator.SetBool(_hashRetract, brawlerCharacter.Controller.StunTime > 0f);
			wingsAnimator.SetBool(_hashGrounded, brawlerCharacter.Movement.State.IsCollidingBelow);
			if (!brawlerCharacter.Movement.State.IsCollidingBelow && brawlerCharacter.CurrentMove != null && brawlerCharacter.CurrentMove.Move != null && (brawlerCharacter.CurrentMove.Move.moveName == "Air Glide" || brawlerCharacter.CurrentMove.Move.moveName == "Air Glide Start"))
			{
				wingsAnimator.SetBool(_hashGlide, true);
			}
			else
			{
				wingsAnimator.SetBool(_hashGlide, false);
			}
		}
	}
}
