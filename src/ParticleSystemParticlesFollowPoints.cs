/*
 * Each LateUpdate moves the particle system to the origin transform and teleports every live
 * particle onto a randomly picked destination transform, reading and writing the particles through
 * a reusable buffer.
 */
using UnityEngine;

public class ParticleSystemParticlesFollowPoints : MonoBehaviour 
{
	public ParticleSystem particleSystemFollowingPoints;
	public Transform particleSystemsOrigin;
	public Transform[] particleSystemsDestinations;
	public int maxParticlesEver = 1000;
	private ParticleSystem.Particle[] m_Particles;
	
	void LateUpdate() 
	{
		InitializeIfNeeded();

		int numDestinations = particleSystemsDestinations.Length;
		int numParticlesAlive = particleSystemFollowingPoints.GetParticles(m_Particles);
		particleSystemFollowingPoints.transform.position = particleSystemsOrigin.position;
		for (int i = 0; i < numParticlesAlive; i++) 
		{
			// Integer Random.Range excludes its upper bound, so the index spans 0 to
			// numDestinations - 1.
			m_Particles[i].position =particleSystemsDestinations[UnityEngine.Random.Range(0,numDestinations)].position;
		}
		particleSystemFollowingPoints.SetParticles(m_Particles, numParticlesAlive);
	}
	void InitializeIfNeeded() 
	{
		// The buffer is sized to maxParticlesEver, and GetParticles fills at most that many.
		if (m_Particles == null || m_Particles.Length < maxParticlesEver) 
			m_Particles = new ParticleSystem.Particle[maxParticlesEver];	
	}
}
