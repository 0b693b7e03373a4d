/*
 * Reacts to damage on an object: each health change plays particles, sound and a hit animation,
 * optionally knocks a rigidbody away from the main player, and shakes the camera, with
 * BreakAndExplode hiding the whole meshes and hit colliders at zero health. Initialize caches the
 * main player's transform for the knock direction and the starting health for measuring each hit.
 */
using UnityEngine;
using UnityEngine.Audio;

public class PinataEnvDamageReceiver : EnvironmentDamageReceiver
{
	public GameObject[] wholePinataMeshes;
	public GameObject explosionParent;
	public FxActivator hitParticles;
	public Vector2 hitCamerashake = new Vector2(-10, 0);
	public Vector2 breakCamerashake = new Vector2(-20, 0);
	public Animator pinataAnimator;

	[Header("Optional")]
	public Rigidbody rigidbodyPinata;
	public CableComponent pinataCable;
	public Transform explodeFX;
	public SoundEffect hitSound, breakSound;

	private Transform playerTransform;
	private BrawlerCharacterController bcc;
	private float  previousTotalHealth;
	public float PhysicsForceMax = 200;

	public float damageMin = 3;
	public float damageMax = 12;

	public override void Initialize(BrawlerCharacter owner)
	{
		OnHealthChanged += PinataEnvDamageReceiver_onHealthChanged;
		pinataAnimator.SetFloat ("health", 1f);
		bcc = GameplayController.Instance.GetController((PlayerIndex)BaseMenuView.mainPlayerIndex);
		if (bcc) 
		{
			playerTransform = bcc.Character.transform;
		}
		previousTotalHealth = health;
		base.Initialize(owner);
	}

	void PinataEnvDamageReceiver_onHealthChanged(EnvironmentDamageReceiver arg1, float currentHealth)
	{
		hitParticles.Activate();
		Singleton<AudioManager>.Instance.PlayCharacterSound(transform, hitSound);
		pinataAnimator.SetFloat ("health", currentHealth/this.health);
		pinataAnimator.SetTrigger ("GetHit");
		if (rigidbodyPinata != null)
		{
			// The hit's damage is clamped to [damageMin, damageMax] and divided by damageMax, so
			// with 3 and 12 a 6-point hit gives 0.5, a 1-point hit 0.25 and a 20-point hit 1.
			var touchingDamage = previousTotalHealth - currentHealth;
			var percentDamage = ((touchingDamage > damageMax) ? damageMax : ((touchingDamage < damageMin) ? damageMin : touchingDamage)) / damageMax;
			// forceX equals the object's x minus the player's, and the y term is its height above
			// the player, so the impulse points from player to object: player at (2,0), object at
			// (5,3) and fraction 0.5 give (300,300,0) with the default maximum.
			var forceX = System.Math.Abs(playerTransform.position.x - rigidbodyPinata.transform.position.x) * ((playerTransform.position.x > rigidbodyPinata.transform.position.x) ? -1 : 1);
			// previousTotalHealth advances only when a rigidbody is set.
			previousTotalHealth = currentHealth;
			rigidbodyPinata.AddForce (new Vector3(forceX, rigidbodyPinata.transform.position.y - playerTransform.position.y, 0) * percentDamage * PhysicsForceMax, ForceMode.Impulse);
		}
		if (currentHealth <= 0)
		{
			BreakAndExplode();
			GameplayController.Instance.ShakeCamera(breakCamerashake);
		}
		else
		{
			GameplayController.Instance.ShakeCamera(hitCamerashake);
		}
	}

	public void SimulateGettingHit()
	{
		pinataAnimator.SetTrigger ("GetHit");
		if (rigidbodyPinata != null) {
			// Plays the hit animation and adds a random horizontal impulse of up to 1.1 times the
			// maximum either way, without changing health.
			rigidbodyPinata.AddForce(PhysicsForceMax*Vector3.right * Random.Range(-1.1f, 1.1f), ForceMode.Impulse);
		}
	}

	public void BreakAndExplode()
	{
		for(int i =0; i< this.wholePinataMeshes.Length; i++)
		{
			this.wholePinataMeshes[i].SetActive(false);
		}
		for (int j = 0; j < hitBoxColliders.Length; j++) {
			hitBoxColliders [j].gameObject.SetActive (false);
		}
		explosionParent.gameObject.SetActive(true);
		if (explodeFX != null)
		{
			explodeFX.parent = transform;
		}
		Singleton<AudioManager>.Instance.PlayCharacterSound(transform, breakSound);
	}

	public override void Reset()
	{
		explosionParent.gameObject.SetActive(false);
		OnHealthChanged -= PinataEnvDamageReceiver_onHealthChanged;
		base.Reset();
	}
}
