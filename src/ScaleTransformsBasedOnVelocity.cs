/*
 * Estimates the average x movement of the first transform over its first frames after being
 * enabled, then scales the x of every listed transform by it. Each frame, the x displacement from
 * the spawn point is summed and divided by the frame count. The result is clamped to the velocity
 * range and mapped linearly onto the scale range. After framesToSampleVelocity frames sampling
 * stops and the last scale remains.
 */
using UnityEngine;

public class ScaleTransformsBasedOnVelocity : MonoBehaviour
{
	public Transform[] transformsToScale;
	public float maxVelocityMaxScale = 3;
	public float minVelocityMinScale = 1;
	public float maxScale = 1;
	public float minScale = 0.5f;
	public int framesToSampleVelocity = 9;

	private int currentSamplingFrame;
	private Vector3 initialSpawnPosition;
	private float averageVelocity;
	bool computingVelocity = false;

	private float sumOfDeltaDistances;

	void OnEnable()
	{
		initialSpawnPosition = transformsToScale[0].position;

		currentSamplingFrame = 0;
		sumOfDeltaDistances = 0;
		computingVelocity = true;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (computingVelocity)
		{
			if (currentSamplingFrame < framesToSampleVelocity)
			{
				currentSamplingFrame++;
				sumOfDeltaDistances += transformsToScale[0].position.x - initialSpawnPosition.x;
				averageVelocity = sumOfDeltaDistances/currentSamplingFrame;

				ScaleObjectsBasedOnVelocity();
			}
			else
			{
				computingVelocity = false;
				Debug.Log("average velocity: " + averageVelocity);
			}
		}
	}

	void ScaleObjectsBasedOnVelocity()
	{
		averageVelocity = Mathf.Clamp(averageVelocity, minVelocityMinScale, maxVelocityMaxScale);

		// With the defaults, an average of 2 gives (2 - 1) / (3 - 1) = 0.5 and a scale x of 0.75.
		float normalizedValue = (averageVelocity - minVelocityMinScale) / (maxVelocityMaxScale - minVelocityMinScale);

		float interpolatedScaleValue = Mathf.Lerp(minScale, maxScale, normalizedValue);

		for (int i = 0; i < transformsToScale.Length; i++)
		{
			transformsToScale[i].localScale = new Vector3(interpolatedScaleValue, transformsToScale[i].localScale.y, transformsToScale[i].localScale.z);
		}
	}
}
