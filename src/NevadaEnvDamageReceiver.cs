/*
 * Reacts to each health change of a breakable environment object with particles, sound, an
 * animator health ratio and camera shake, and swaps to its exploded objects at zero health. Its
 * hit colliders join pathfinding before initialization and leave it on breaking; ten gameplay
 * frames later another damage receiver and a ledge grab point are switched on.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Audio;

public class NevadaEnvDamageReceiver : EnvironmentDamageReceiver
{
	public EnvironmentDamageReceiver activateOnExplode;
	public LedgeGrabAnchorPoint activateledgeGrabOnExplode;
	public GameObject preExplosionParent;
	public GameObject explosionParent;
	public FxActivator hitParticles;
	public Vector2 hitCamerashake = new Vector2(-10, 0);
	public Vector2 breakCamerashake = new Vector2(-20, 0);
	public Animator shakeAnimator;

	public SoundEffect hitSound, breakSound;

	public override void PreInitialize()
	{
		LevelSetup.Instance.pathfinding.NavigationElementAdd(hitBoxColliders, false, false);
	}

	public override void Initialize(BrawlerCharacter owner)
	{
		// Initialize subscribes and Reset unsubscribes, so each Initialize needs a matching Reset
		// or a hit is handled twice.
		OnHealthChanged += NevadaEnvDamageReceiver_onHealthChanged;
		shakeAnimator.SetFloat ("health", 1f);
		base.Initialize(owner);
	}

	void NevadaEnvDamageReceiver_onHealthChanged(EnvironmentDamageReceiver arg1, float currentHealth)
	{
		hitParticles.Activate();
		Singleton<AudioManager>.Instance.PlayCharacterSound(transform, hitSound);
		// The ratio is current health over the health field, so 30 of 60 gives 0.5.
		shakeAnimator.SetFloat ("health", currentHealth/this.health);
		shakeAnimator.SetTrigger("Hit");
		if (currentHealth <= 0)
		{
			preExplosionParent.gameObject.SetActive(false);
			explosionParent.gameObject.SetActive(true);
			Singleton<AudioManager>.Instance.PlayCharacterSound(transform, breakSound);
			GameplayController.Instance.ShakeCamera(breakCamerashake);

			LevelSetup.Instance.pathfinding.NavigationElementRemove(hitBoxColliders);

			GameplayController.Instance.StartGameplayCoroutine(ActivateDamageReceiverDelayed());
		}
		else
		{
			GameplayController.Instance.ShakeCamera(hitCamerashake);
		}
	}

	public override void Reset()
	{
		preExplosionParent.gameObject.SetActive(true);
		explosionParent.gameObject.SetActive(false);
		OnHealthChanged -= NevadaEnvDamageReceiver_onHealthChanged;
		base.Reset();
	}

	IEnumerator ActivateDamageReceiverDelayed()
	{
		yield return new WaitForGameplayFrames(10);
		if (activateOnExplode)
		{
			activateOnExplode.Initialize (null);
		}
		if (activateledgeGrabOnExplode != null)
		{
			activateledgeGrabOnExplode.Activate ();
		}
	}
}
