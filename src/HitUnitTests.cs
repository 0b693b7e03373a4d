/*
 * Execute steps a vertical launch at a fixed 1/60 s. It logs the peak height and rise time, draws
 * the peak as a debug line, then steps the fall and logs the landing height and fall time.
 * OnDrawGizmos links the gizmozPosition points with spheres and lines.
 */
using System.Collections.Generic;
using UnityEngine;

public class HitUnitTests : UnitTestBase
{
	public float hitAngle;

	public float hitMagnitude;

	public float airFriction;

	public float groundFriction;

	public float weight;

	public float gravity;

	public float maxFallDownForce;

	private float fixedDeltaTIme = 0.01666667f;

	public List<Vector3> gizmozPosition;

	public override void Execute()
	{
		float num = hitMagnitude;
		float num2 = 0f;
		// Velocity change per step. Both loops end only if gravity * weight is negative; for
		// example, gravity -20 and weight 1 give about -0.333 per step.
		float num3 = gravity * weight * fixedDeltaTIme;
		int num4 = 0;
		while (num >= 0f)
		{
			num += num3;
			num2 += num * fixedDeltaTIme;
			num4++;
		}
		Debug.Log("JumpHeight: " + num2 + " TimeUp: " + (float)num4 * fixedDeltaTIme);
		num4 = 0;
		Debug.DrawLine(new Vector3(1f, 0f, 0f), new Vector3(1f, num2, 0f), Color.black);
		num = 0f;
		while (num2 > 0f)
		{
			num += num3;
			// maxFallDownForce acts as a floor on the falling velocity: with -5, the velocity
			// stays at -5 once it would drop below it.
			if (num < maxFallDownForce)
			{
				num = maxFallDownForce;
			}
			num2 += num * fixedDeltaTIme;
			num4++;
		}
		Debug.Log("FinalHeight: " + num2 + " TimeDown: " + (float)num4 * fixedDeltaTIme);
	}

	private void OnDrawGizmos()
	{
		if (gizmozPosition != null && gizmozPosition.Count > 0)
		{
			Gizmos.color = Color.black;
			for (int i = 0; i < gizmozPosition.Count; i++)
			{
				Gizmos.DrawSphere(gizmozPosition[i], 0.3f);
				if (gizmozPosition.Count > i + 1)
				{
					Gizmos.DrawLine(gizmozPosition[i], gizmozPosition[i + 1]);
				}
			}
		}
	}
}
