/*
 * Gives every particle follower component in the effect the same origin transform and the same
 * shared array of destination transforms.
 */
using UnityEngine;

public class FxElectricityFollowPoints : FxActivator
{
	public void SetupParticleSystemFollowers(Transform originPoint, Transform[] pointsToFollow)
	{
		for (int i = 0; i < this.particleSystemsParticlesFollowPoints.Length; i++)
		{
			this.particleSystemsParticlesFollowPoints[i].particleSystemsOrigin = originPoint;
			this.particleSystemsParticlesFollowPoints[i].particleSystemsDestinations = pointsToFollow;
		}
	}

	public ParticleSystemParticlesFollowPoints[] particleSystemsParticlesFollowPoints;
}
