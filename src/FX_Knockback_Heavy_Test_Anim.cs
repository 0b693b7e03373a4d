/*
 * Starts and stops a particle system together with a weapon trail, and stopping fades the trail
 * out over 0.3 seconds.
 */
using UnityEngine;
using Xft;

public class FX_Knockback_Heavy_Test_Anim : MonoBehaviour
{
	public ParticleSystem particles;
	public XWeaponTrail xWeaponTrail;

	public void StartEmit()
	{
		particles.Play();
		xWeaponTrail.Activate();
	}

	public void StopEmit()
	{
		particles.Stop();
		xWeaponTrail.StopSmoothly(0.3f);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
